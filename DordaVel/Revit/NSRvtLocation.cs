using NSGeo.Geometry;
using DordaVel.Revit.Enums;

namespace DordaVel.Revit
{
    /// <summary>
    /// Revit geometry base.
    /// </summary>
    public class RevitGeometryBase
    {
        /// <summary>
        /// These geometry types carry no data. They serve only as type markers for Geometry and
        /// Location.
        /// </summary>
        public RevitGeometryBase()
        {
        }
    }
    /// <summary>
    /// Represent curve or a edge of an element.
    /// </summary>
    public class RvtCurve : RevitGeometryBase
    {
        public RvtCurve()
        {
        }
    }
    /// <summary>
    /// NSPoint, usually represent the insertion point of an element.
    /// </summary>
    public class RvtPoint : RvtCurve
    {
        public RvtPoint()
        {
        }
    }
    /// <summary>
    /// NSPlane, usually represent the curve-hosted instance, i.e. window or door.
    /// </summary>
    public class RvtPlane : RvtCurve
    {
        public RvtPlane()
        {
        }
    }
    /// <summary>
    /// Nsline
    /// </summary>
    public class RvtLine : RvtCurve
    {
        public RvtLine()
        {
        }
    }
    /// <summary>
    /// Arc
    /// </summary>
    public class RvtArc : RvtCurve
    {
        public RvtArc()
        {
        }
    }
}
