// Stand-in for NSGeo's curves (NSGeo.Geometry): lines, arcs and circles, poly curves and
// polylines.
using System;
using System.Collections.Generic;
using System.Linq;

namespace NSGeo.Geometry
{
    /// <summary>
    /// Every curve gives its ends and its sample points, which Brep joins into loops: a line gives
    /// its two ends, an arc 33 evenly spaced points, a poly curve its segments' points in order,
    /// and a polyline its vertices. Only ArcCurve succeeds in TryGetArc, and in TryGetCircle only
    /// when its sweep is within 1e-9 of a full turn. ArcCurve.Transform measures the radius again
    /// from a moved rim point, so a scaling changes the radius.
    /// </summary>
    [Serializable]
    public abstract class Curve : GeometryBase
    {
        public abstract Point3d PointAtStart { get; }
        public abstract Point3d PointAtEnd { get; }

        public virtual bool IsLinear() => false;

        public virtual bool IsArc() => false;

        public virtual bool IsCircle() => false;

        public virtual bool TryGetArc(ref Arc arc, double tolerance) => false;

        public virtual bool TryGetCircle(ref Circle circle, double tolerance) => false;

        /// <summary>
        /// Points along the curve from start to end, for loops and their containment.
        /// </summary>
        internal abstract IEnumerable<Point3d> Points();
    }

    [Serializable]
    public class LineCurve : Curve
    {
        public Line Line;

        public LineCurve(Point3d from, Point3d to)
        {
            Line = new Line(from, to);
        }

        public override Point3d PointAtStart => Line.From;
        public override Point3d PointAtEnd => Line.To;

        public override bool IsLinear() => true;

        public override bool Transform(Transform xform)
        {
            Line.From.Transform(xform);
            Line.To.Transform(xform);
            return true;
        }

        internal override IEnumerable<Point3d> Points() => new[] { Line.From, Line.To };
    }

    [Serializable]
    public class ArcCurve : Curve
    {
        private Arc arc;

        public ArcCurve(Arc arc)
        {
            this.arc = arc;
        }

        public ArcCurve(Circle circle)
        {
            arc = new Arc { Plane = circle.Plane, Radius = circle.Radius, StartAngle = 0, Angle = 2 * Math.PI };
        }

        public override Point3d PointAtStart => arc.StartPoint;
        public override Point3d PointAtEnd => arc.EndPoint;

        public override bool IsArc() => true;

        public override bool IsCircle() => Math.Abs(arc.Angle - 2 * Math.PI) < 1e-9;

        public override bool TryGetArc(ref Arc arc, double tolerance)
        {
            arc = this.arc;
            return true;
        }

        public override bool TryGetCircle(ref Circle circle, double tolerance)
        {
            if (!IsCircle())
                return false;
            circle = new Circle { Plane = arc.Plane, Radius = arc.Radius };
            return true;
        }

        public override bool Transform(Transform xform)
        {
            Point3d rim = arc.Plane.PointAt(arc.Radius, 0);
            arc.Plane.Transform(xform);
            rim.Transform(xform);
            arc.Radius = rim.DistanceTo(arc.Plane.Origin);
            return true;
        }

        internal override IEnumerable<Point3d> Points() =>
            Enumerable.Range(0, 33).Select(i => arc.PointAtAngle(arc.StartAngle + arc.Angle * i / 32));
    }

    [Serializable]
    public class PolyCurve : Curve
    {
        private List<Curve> segments = new List<Curve>();

        public int SpanCount => segments.Count;

        public bool AppendSegment(Curve curve)
        {
            segments.Add(curve);
            return true;
        }

        public Curve SegmentCurve(int index) => segments[index];

        public override Point3d PointAtStart => segments.First().PointAtStart;
        public override Point3d PointAtEnd => segments.Last().PointAtEnd;

        public override bool Transform(Transform xform)
        {
            segments.ForEach(segment => segment.Transform(xform));
            return true;
        }

        internal override IEnumerable<Point3d> Points() => segments.SelectMany(segment => segment.Points());
    }

    [Serializable]
    public class Polyline : List<Point3d>
    {
        public Polyline(IEnumerable<Point3d> points) : base(points)
        {
        }
    }

    [Serializable]
    public class PolylineCurve : Curve
    {
        private List<Point3d> points;

        public PolylineCurve(IEnumerable<Point3d> points)
        {
            this.points = points.ToList();
        }

        public bool TryGetPolyline(out Polyline polyline)
        {
            polyline = new Polyline(points);
            return true;
        }

        public override Point3d PointAtStart => points.First();
        public override Point3d PointAtEnd => points.Last();

        public override bool IsLinear() => points.Count == 2;

        public override bool Transform(Transform xform)
        {
            for (int i = 0; i < points.Count; i++)
            {
                Point3d point = points[i];
                point.Transform(xform);
                points[i] = point;
            }
            return true;
        }

        internal override IEnumerable<Point3d> Points() => points;
    }
}
