using System.Collections.Generic;

namespace DordaVel.Revit
{
    /// <summary>
    /// Creates a NSRvtDatabase object with the given inputs and fields.
    /// </summary>
    public class NSRvtDatabase
    {
        /// <summary>
        /// Every list starts null until it is assigned.
        /// </summary>
        public List<NSRvtCategory> NSRvtCategories { get; set; }
        public List<NSRvtFamily> NSRvtFamilies { get; set; }
        public List<NSRvtType> NSRvtType { get; set; }
        public List<NSRvtLevel> NSRvtLevel { get; set; }
        public List<NSRvtInstance> NSRvtInstance { get; set; }
    }
}
