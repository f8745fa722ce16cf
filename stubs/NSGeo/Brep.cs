// Stand-in for NSGeo's boundary representation (NSGeo.Geometry): planar faces bounded by closed
// loops of curves in the XY plane.
using System;
using System.Collections.Generic;
using System.Linq;

namespace NSGeo.Geometry
{
    /// <summary>
    /// JoinLoops chains the non-null curves greedily, taking the first remaining curve whose start
    /// or end meets the open end, and reversing its sample points when the match is at its end. It
    /// drops chains that fail to close or whose shoelace area is zero. Create ranks nesting by
    /// counting the larger loops whose outline holds a loop's first point under an even-odd ray
    /// test. The bool overload fixes three decimals, which gives a tolerance of 0.0005.
    /// </summary>
    [Serializable]
    public class Brep : GeometryBase
    {
        /// <summary>
        /// The curves of the face's outer loop, and those of each hole.
        /// </summary>
        public List<Curve> OuterLoop = new List<Curve>();
        public List<List<Curve>> InnerLoops = new List<List<Curve>>();

        public static bool Create(IEnumerable<Curve> curves, out Brep[] breps)
        {
            breps = Create(curves, out string _, 3, false);
            return breps != null;
        }

        /// <summary>
        /// One planar brep for each closed loop among the curves that lies inside an even number of
        /// other loops; the loops directly inside it are its holes. Open curves are joined where
        /// their ends agree to the given decimal places. Null when no loop closes.
        /// </summary>
        public static Brep[] Create(IEnumerable<Curve> curves, out string message, int decimals, bool debug)
        {
            List<Loop> loops = JoinLoops(curves.Where(curve => curve != null).ToList(), 0.5 * Math.Pow(10, -decimals));
            message = loops.Count + " closed loops";
            var breps = new List<Brep>();
            foreach (Loop loop in loops)
            {
                List<Loop> around = loops.Where(other => other != loop && other.Encloses(loop)).ToList();
                if (around.Count % 2 == 1)
                    continue;
                var brep = new Brep { OuterLoop = loop.Curves };
                foreach (Loop hole in loops.Where(hole => hole != loop && loop.Encloses(hole)))
                {
                    if (loops.Count(other => other != hole && other.Encloses(hole)) == around.Count + 1)
                        brep.InnerLoops.Add(hole.Curves);
                }
                breps.Add(brep);
            }
            return breps.Count == 0 ? null : breps.ToArray();
        }

        public override bool Transform(Transform xform)
        {
            foreach (Curve curve in OuterLoop.Concat(InnerLoops.SelectMany(loop => loop)))
                curve.Transform(xform);
            return true;
        }

        private class Loop
        {
            public List<Curve> Curves = new List<Curve>();
            public List<Point3d> Outline = new List<Point3d>();

            public double Area
            {
                get
                {
                    double area = 0;
                    for (int i = 0, j = Outline.Count - 1; i < Outline.Count; j = i++)
                        area += Outline[j].X * Outline[i].Y - Outline[i].X * Outline[j].Y;
                    return Math.Abs(area / 2);
                }
            }

            public bool Encloses(Loop other) => other.Area < Area && Contains(other.Outline[0]);

            private bool Contains(Point3d p)
            {
                bool inside = false;
                for (int i = 0, j = Outline.Count - 1; i < Outline.Count; j = i++)
                {
                    Point3d a = Outline[i], b = Outline[j];
                    if ((a.Y > p.Y) != (b.Y > p.Y) && p.X < (b.X - a.X) * (p.Y - a.Y) / (b.Y - a.Y) + a.X)
                        inside = !inside;
                }
                return inside;
            }
        }

        private static List<Loop> JoinLoops(List<Curve> open, double tolerance)
        {
            var loops = new List<Loop>();
            while (open.Count > 0)
            {
                var loop = new Loop();
                Curve curve = open[0];
                open.RemoveAt(0);
                loop.Curves.Add(curve);
                loop.Outline.AddRange(curve.Points());
                Point3d start = curve.PointAtStart, end = curve.PointAtEnd;
                while (end.DistanceTo(start) > tolerance)
                {
                    int next = open.FindIndex(c => c.PointAtStart.DistanceTo(end) <= tolerance || c.PointAtEnd.DistanceTo(end) <= tolerance);
                    if (next < 0)
                        break;
                    curve = open[next];
                    open.RemoveAt(next);
                    bool forward = curve.PointAtStart.DistanceTo(end) <= tolerance;
                    loop.Curves.Add(curve);
                    loop.Outline.AddRange(forward ? curve.Points() : curve.Points().Reverse());
                    end = forward ? curve.PointAtEnd : curve.PointAtStart;
                }
                if (end.DistanceTo(start) <= tolerance && loop.Area > 0)
                    loops.Add(loop);
            }
            return loops;
        }
    }
}
