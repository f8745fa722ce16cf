using System.Collections.Generic;
using System.Drawing;


namespace DordaVel.Revit
{
    /// <summary>
    /// Revit category
    /// </summary>
    /// <param name="id">Revit Layer's element Id.</param>
    public class NSRvtCategory
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="id"></param>
        public NSRvtCategory(int id)
        {
            // The id can only be set here or inside this assembly.
            ElementId = id;
        }
        /// <summary>
        /// Element Id.
        /// </summary>
        public int ElementId { get; internal set; }
        /// <summary>
        /// Category's default line(i.e. curve or edge) color.
        /// </summary>
        public Color LineColor { get; set; }
        /// <summary>
        /// Category's default material.
        /// </summary>
        public NSRvtMaterial Material { get; set; }
        /// <summary>
        /// 图层名字
        /// </summary>
        public string CategoryName { get; set; }
        /// <summary>
        /// Parent Catgeory, if its a subCatgeory.
        /// </summary>
        public NSRvtCategory Parent { get; set; }
        /// <summary>
        /// Sub(child) catgeories.
        /// </summary>
        public List<NSRvtCategory> SubCategories { get; set; }
    }
}
