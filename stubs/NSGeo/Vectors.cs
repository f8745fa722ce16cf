// Stand-in for NSGeo's points, vectors, planes, lines, boxes and transforms (NSGeo.Geometry).
using System;
using Newtonsoft.Json;

namespace NSGeo.Geometry
{
    /// <summary>
    /// Points and vectors are value structs, so Point3d.Transform and Plane.Transform change only
    /// the variable they are called on; a point read out of a list must be written back, as
    /// PolylineCurve does. Transform applies its 4x4 matrix with w = 1 to points and w = 0 to
    /// directions, so a translation moves origins but leaves axes alone. Rotation puts the
    /// axis-angle matrix R in the upper 3x3 and c − R·c in the last column, which keeps the centre
    /// c fixed. Plane.Transform normalises the moved X and Y axes and rebuilds Z from their cross
    /// product.
    /// </summary>
    [Serializable]
    public struct Point3d
    {
        public double X;
        public double Y;
        public double Z;

        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public void Transform(Transform xform)
        {
            this = xform.Apply(this, 1);
        }

        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        public static Point3d operator +(Point3d a, Vector3d v) => new Point3d(a.X + v.X, a.Y + v.Y, a.Z + v.Z);

        internal double DistanceTo(Point3d other) => (this - other).Length;
    }

    [Serializable]
    public struct Vector3d
    {
        public double X;
        public double Y;
        public double Z;

        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public Vector3d(Point3d point) : this(point.X, point.Y, point.Z)
        {
        }

        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);

        public static Vector3d operator *(double t, Vector3d v) => new Vector3d(t * v.X, t * v.Y, t * v.Z);

        internal double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

        internal Vector3d Unit => (1 / Length) * this;

        internal static double Dot(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

        internal static Vector3d Cross(Vector3d a, Vector3d b) =>
            new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
    }

    /// <summary>
    /// A plane from an origin and three unit axes; made from a normal, its X axis follows CAD's
    /// arbitrary axis rule, so angles in it are the angles CAD measures.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.Fields)]
    public struct Plane
    {
        public Point3d Origin;
        public Vector3d XAxis;
        public Vector3d YAxis;
        public Vector3d ZAxis;

        public Plane(Point3d origin, Vector3d normal)
        {
            ZAxis = normal.Unit;
            bool nearZ = Math.Abs(ZAxis.X) < 1.0 / 64 && Math.Abs(ZAxis.Y) < 1.0 / 64;
            XAxis = Vector3d.Cross(nearZ ? Vector3d.YAxis : Vector3d.ZAxis, ZAxis).Unit;
            YAxis = Vector3d.Cross(ZAxis, XAxis);
            Origin = origin;
        }

        public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection)
        {
            Origin = origin;
            XAxis = xDirection.Unit;
            ZAxis = Vector3d.Cross(xDirection, yDirection).Unit;
            YAxis = Vector3d.Cross(ZAxis, XAxis);
        }

        public Vector3d Normal => ZAxis;

        internal Point3d PointAt(double u, double v) => Origin + u * XAxis + v * YAxis;

        internal void Transform(Transform xform)
        {
            Origin.Transform(xform);
            XAxis = xform.Apply(XAxis, 0).Unit;
            YAxis = xform.Apply(YAxis, 0).Unit;
            ZAxis = Vector3d.Cross(XAxis, YAxis).Unit;
        }
    }

    [Serializable]
    public struct Line
    {
        public Point3d From;
        public Point3d To;

        public Line(Point3d from, Point3d to)
        {
            From = from;
            To = to;
        }
    }

    [Serializable]
    public struct BoundingBox
    {
        public Point3d Min;
        public Point3d Max;
    }

    /// <summary>
    /// A 4x4 matrix acting on points (w = 1) and vectors (w = 0).
    /// </summary>
    [Serializable]
    public class Transform
    {
        private readonly double[,] m = new double[4, 4];

        public static Transform Identity
        {
            get
            {
                var xform = new Transform();
                for (int i = 0; i < 4; i++)
                    xform.m[i, i] = 1;
                return xform;
            }
        }

        public static Transform Translation(Vector3d motion)
        {
            var xform = Identity;
            xform.m[0, 3] = motion.X;
            xform.m[1, 3] = motion.Y;
            xform.m[2, 3] = motion.Z;
            return xform;
        }

        /// <summary>
        /// Turns by the angle, counter-clockwise about the axis, around the centre.
        /// </summary>
        public static Transform Rotation(double angle, Vector3d axis, Point3d center)
        {
            Vector3d u = axis.Unit;
            double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
            var xform = Identity;
            double[,] r =
            {
                { t * u.X * u.X + c, t * u.X * u.Y - s * u.Z, t * u.X * u.Z + s * u.Y },
                { t * u.X * u.Y + s * u.Z, t * u.Y * u.Y + c, t * u.Y * u.Z - s * u.X },
                { t * u.X * u.Z - s * u.Y, t * u.Y * u.Z + s * u.X, t * u.Z * u.Z + c },
            };
            double[] p = { center.X, center.Y, center.Z };
            for (int i = 0; i < 3; i++)
            {
                xform.m[i, 3] = p[i];
                for (int j = 0; j < 3; j++)
                {
                    xform.m[i, j] = r[i, j];
                    xform.m[i, 3] -= r[i, j] * p[j];
                }
            }
            return xform;
        }

        internal Point3d Apply(Point3d p, double w)
        {
            double[] v = { p.X, p.Y, p.Z, w };
            double[] o = new double[3];
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 4; j++)
                    o[i] += m[i, j] * v[j];
            return new Point3d(o[0], o[1], o[2]);
        }

        internal Vector3d Apply(Vector3d v, double w) => new Vector3d(Apply(new Point3d(v.X, v.Y, v.Z), w));
    }
}
