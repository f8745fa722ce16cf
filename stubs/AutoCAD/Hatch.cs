// Stand-in for AutoCAD's hatches (Autodesk.AutoCAD.DatabaseServices): loops of bulge vertices or
// of 2D lines and circular arcs, and the pattern's name, scale and angle.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    [System.Flags]
    public enum HatchLoopTypes
    {
        Default = 0,
        External = 1,
        Polyline = 2,
    }

    public enum HatchPatternType
    {
        UserDefined = 0,
        PreDefined = 1,
        CustomDefined = 2,
    }

    public enum HatchStyle
    {
        Normal = 0,
        Outer = 1,
        Ignore = 2,
    }

    public class BulgeVertex
    {
        public BulgeVertex(Point2d vertex, double bulge)
        {
            Vertex = vertex;
            Bulge = bulge;
        }

        public Point2d Vertex { get; }
        public double Bulge { get; }
    }

    public class BulgeVertexCollection : Collection<BulgeVertex>
    {
    }

    public class HatchLoop
    {
        public HatchLoop(HatchLoopTypes loopType)
        {
            LoopType = loopType;
        }

        public HatchLoopTypes LoopType { get; }
        public bool IsPolyline => (LoopType & HatchLoopTypes.Polyline) != 0;
        public BulgeVertexCollection Polyline { get; } = new BulgeVertexCollection();
        public Curve2dCollection Curves { get; } = new Curve2dCollection();

        internal HatchLoop TransformedBy(Matrix3d m)
        {
            var loop = new HatchLoop(LoopType);
            foreach (BulgeVertex v in Polyline)
                loop.Polyline.Add(new BulgeVertex(v.Vertex.TransformBy(m), v.Bulge));
            foreach (Curve2d c in Curves)
                loop.Curves.Add(c.TransformedBy(m));
            return loop;
        }
    }

    public class Hatch : Entity
    {
        private List<HatchLoop> loops = new List<HatchLoop>();

        public Hatch() : base("AcDbHatch")
        {
        }

        public string PatternName { get; private set; } = "SOLID";
        public double PatternScale { get; set; } = 1;
        public double PatternAngle { get; set; }
        public HatchStyle HatchStyle { get; set; }
        public int NumberOfLoops => loops.Count;

        public HatchLoop GetLoopAt(int index) => loops[index];

        /// <summary>
        /// Keeps a copy, so the caller may go on changing its loop.
        /// </summary>
        public void AppendLoop(HatchLoop loop) => loops.Add(loop.TransformedBy(Matrix3d.Identity));

        /// <summary>
        /// The pattern type is ignored here and only the name is kept, unlike AutoCAD, which
        /// records the type as well.
        /// </summary>
        public void SetHatchPattern(HatchPatternType patternType, string patternName) => PatternName = patternName;

        /// <summary>
        /// Does nothing in this stub, unlike AutoCAD, which computes the pattern lines of the hatch
        /// here.
        /// </summary>
        public void EvaluateHatch(bool underestimateNumLines)
        {
        }

        public override void TransformBy(Matrix3d transform) => loops = loops.Select(l => l.TransformedBy(transform)).ToList();

        internal override DBObject Copy()
        {
            var copy = (Hatch)base.Copy();
            copy.loops = new List<HatchLoop>(loops);
            return copy;
        }
    }
}
