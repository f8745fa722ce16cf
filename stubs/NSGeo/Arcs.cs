// Stand-in for NSGeo's arcs and circles (NSGeo.Geometry).
using System;
using Newtonsoft.Json;

namespace NSGeo.Geometry
{
    /// <summary>
    /// An arc of a circle in its plane, from StartAngle through Angle, counter-clockwise about the
    /// plane's normal.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.Fields)]
    public struct Arc
    {
        public Plane Plane;
        public double Radius;
        public double StartAngle;
        public double Angle;

        public Arc(Point3d center, double radius, double angle)
        {
            Plane = new Plane(center, Vector3d.ZAxis);
            Radius = radius;
            StartAngle = 0;
            Angle = angle;
        }

        /// <summary>
        /// The arc that leaves the start point along the tangent and ends at the end point.
        /// </summary>
        public Arc(Point3d start, Vector3d startTangent, Point3d end)
        {
            Vector3d chord = end - start;
            Vector3d tangent = startTangent.Unit;
            Vector3d normal = Vector3d.Cross(tangent, chord).Unit;
            Vector3d toCenter = Vector3d.Cross(normal, tangent);
            Radius = Vector3d.Dot(chord, chord) / (2 * Vector3d.Dot(chord, toCenter));
            Point3d center = start + Radius * toCenter;
            Plane = new Plane(center, start - center, tangent);
            StartAngle = 0;
            Angle = Math.Atan2(Vector3d.Dot(end - center, Plane.YAxis), Vector3d.Dot(end - center, Plane.XAxis));
            if (Angle <= 0)
                Angle += 2 * Math.PI;
        }

        public Point3d Center => Plane.Origin;
        public double EndAngle => StartAngle + Angle;
        public Point3d StartPoint => PointAtAngle(StartAngle);
        public Point3d MidPoint => PointAtAngle(StartAngle + Angle / 2);
        public Point3d EndPoint => PointAtAngle(EndAngle);

        internal Point3d PointAtAngle(double angle) => Plane.PointAt(Radius * Math.Cos(angle), Radius * Math.Sin(angle));
    }

    [Serializable]
    [JsonObject(MemberSerialization.Fields)]
    public struct Circle
    {
        public Plane Plane;
        public double Radius;

        public Circle(Point3d center, double radius)
        {
            Plane = new Plane(center, Vector3d.ZAxis);
            Radius = radius;
        }

        public Point3d Center => Plane.Origin;
        public Vector3d Normal => Plane.ZAxis;
    }
}
