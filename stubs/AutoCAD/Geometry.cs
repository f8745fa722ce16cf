// Stand-in for AutoCAD's geometry classes (Autodesk.AutoCAD.Geometry) and colours
// (Autodesk.AutoCAD.Colors).
using System;
using System.Collections.ObjectModel;

namespace Autodesk.AutoCAD.Geometry
{
    public struct Point2d
    {
        public Point2d(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }
        public double Y { get; }

        /// <summary>
        /// This stub takes a Matrix3d and drops the Z of the result, whereas AutoCAD's
        /// Point2d.TransformBy takes a Matrix2d.
        /// </summary>
        public Point2d TransformBy(Matrix3d m)
        {
            Point3d p = new Point3d(X, Y, 0).TransformBy(m);
            return new Point2d(p.X, p.Y);
        }

        public static Vector2d operator -(Point2d a, Point2d b) => new Vector2d(a.X - b.X, a.Y - b.Y);
    }

    public struct Vector2d
    {
        public Vector2d(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }
        public double Y { get; }

        /// <summary>
        /// The angle from the X axis, counter-clockwise, from 0 up to 2π.
        /// </summary>
        public double Angle => (Math.Atan2(Y, X) + 2 * Math.PI) % (2 * Math.PI);
    }

    public struct Point3d
    {
        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public Point3d TransformBy(Matrix3d m) => m.Apply(X, Y, Z, 1);

        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        public double DistanceTo(Point3d other) => Math.Sqrt((X - other.X) * (X - other.X) + (Y - other.Y) * (Y - other.Y) + (Z - other.Z) * (Z - other.Z));
    }

    public struct Vector3d
    {
        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);

        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

        public Vector3d GetNormal() => new Vector3d(X / Length, Y / Length, Z / Length);

        public Vector3d CrossProduct(Vector3d v) => new Vector3d(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);

        /// <summary>
        /// The angle from this vector to the other, counter-clockwise about the reference vector,
        /// from 0 up to 2π.
        /// </summary>
        public double GetAngleTo(Vector3d vector, Vector3d referenceVector)
        {
            Vector3d cross = CrossProduct(vector);
            double sine = cross.Length * Math.Sign(cross.X * referenceVector.X + cross.Y * referenceVector.Y + cross.Z * referenceVector.Z);
            return (Math.Atan2(sine, X * vector.X + Y * vector.Y + Z * vector.Z) + 2 * Math.PI) % (2 * Math.PI);
        }

        public Vector3d TransformBy(Matrix3d m)
        {
            Point3d p = m.Apply(X, Y, Z, 0);
            return new Vector3d(p.X, p.Y, p.Z);
        }
    }

    public struct Scale3d
    {
        public Scale3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }

    public class Plane
    {
        public Plane(Point3d origin, Vector3d normal)
        {
            Origin = origin;
            Normal = normal;
        }

        public Point3d Origin { get; }
        public Vector3d Normal { get; }
    }

    /// <summary>
    /// A 4x4 matrix in row order, acting on points (w = 1) and vectors (w = 0).
    /// </summary>
    public struct Matrix3d
    {
        private readonly double[] m;

        public Matrix3d(double[] data)
        {
            m = (double[])data.Clone();
        }

        private double[] Data => m ?? Identity.m;

        public static Matrix3d Identity => new Matrix3d(new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 });

        public static Matrix3d Displacement(Vector3d v) => new Matrix3d(new double[] { 1, 0, 0, v.X, 0, 1, 0, v.Y, 0, 0, 1, v.Z, 0, 0, 0, 1 });

        /// <summary>
        /// Turns about an axis parallel to Z through the centre.
        /// </summary>
        public static Matrix3d Rotation(double angle, Vector3d axis, Point3d center)
        {
            // Only the sign of axis.Z is used, so the turn is always about a line parallel to Z
            // through the centre, whereas AutoCAD's Matrix3d.Rotation turns about an axis pointing
            // in any direction.
            double c = Math.Cos(angle), s = Math.Sin(angle) * Math.Sign(axis.Z == 0 ? 1 : axis.Z);
            return Displacement(new Vector3d(center.X, center.Y, center.Z))
                * new Matrix3d(new double[] { c, -s, 0, 0, s, c, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 })
                * Displacement(new Vector3d(-center.X, -center.Y, -center.Z));
        }

        /// <summary>
        /// From the coordinate system of a plane through the origin with this normal (its X axis
        /// by the arbitrary axis rule) to the world.
        /// </summary>
        public static Matrix3d PlaneToWorld(Vector3d normal)
        {
            Vector3d z = normal.GetNormal();
            Vector3d x = (Math.Abs(z.X) < 1.0 / 64 && Math.Abs(z.Y) < 1.0 / 64 ? new Vector3d(0, 1, 0) : Vector3d.ZAxis).CrossProduct(z).GetNormal();
            Vector3d y = z.CrossProduct(x);
            return new Matrix3d(new double[] { x.X, y.X, z.X, 0, x.Y, y.Y, z.Y, 0, x.Z, y.Z, z.Z, 0, 0, 0, 0, 1 });
        }

        public static Matrix3d Scaling(Scale3d scale) => new Matrix3d(new double[] { scale.X, 0, 0, 0, 0, scale.Y, 0, 0, 0, 0, scale.Z, 0, 0, 0, 0, 1 });

        public static Matrix3d operator *(Matrix3d a, Matrix3d b)
        {
            double[] x = a.Data, y = b.Data, r = new double[16];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++)
                        r[i * 4 + j] += x[i * 4 + k] * y[k * 4 + j];
            return new Matrix3d(r);
        }

        internal Point3d Apply(double x, double y, double z, double w)
        {
            double[] d = Data;
            return new Point3d(d[0] * x + d[1] * y + d[2] * z + d[3] * w, d[4] * x + d[5] * y + d[6] * z + d[7] * w, d[8] * x + d[9] * y + d[10] * z + d[11] * w);
        }

        /// <summary>
        /// The scale of X, the angle X turns by in the XY plane, and whether the matrix is a
        /// rotation with one scale on all axes.
        /// </summary>
        internal double XScale => XAxis.Length;
        internal double XAngle => Math.Atan2(XAxis.Y, XAxis.X);
        internal Vector3d XAxis => new Vector3d(1, 0, 0).TransformBy(this);

        public bool IsUniscaledOrtho()
        {
            Vector3d x = XAxis, y = new Vector3d(0, 1, 0).TransformBy(this), z = new Vector3d(0, 0, 1).TransformBy(this);
            double tolerance = 1e-9 * x.Length;
            return Math.Abs(x.Length - y.Length) < tolerance && Math.Abs(x.Length - z.Length) < tolerance
                && Math.Abs(x.X * y.X + x.Y * y.Y + x.Z * y.Z) < tolerance * x.Length
                && Math.Abs(y.X * z.X + y.Y * z.Y + y.Z * z.Z) < tolerance * x.Length;
        }
    }

    public abstract class Curve2d
    {
        internal abstract Curve2d TransformedBy(Matrix3d m);
    }

    public class LineSegment2d : Curve2d
    {
        public LineSegment2d(Point2d start, Point2d end)
        {
            StartPoint = start;
            EndPoint = end;
        }

        public Point2d StartPoint { get; }
        public Point2d EndPoint { get; }

        internal override Curve2d TransformedBy(Matrix3d m) => new LineSegment2d(StartPoint.TransformBy(m), EndPoint.TransformBy(m));
    }

    /// <summary>
    /// A circular arc from StartAngle to EndAngle, both measured from the reference vector in the
    /// arc's direction; a whole circle runs 0 to 2π.
    /// </summary>
    public class CircularArc2d : Curve2d
    {
        public CircularArc2d(Point2d center, double radius) : this(center, radius, 0, 2 * Math.PI, new Vector2d(1, 0), false)
        {
        }

        public CircularArc2d(Point2d center, double radius, double startAngle, double endAngle, Vector2d referenceVector, bool isClockWise)
        {
            Center = center;
            Radius = radius;
            StartAngle = startAngle;
            EndAngle = endAngle;
            ReferenceVector = referenceVector;
            IsClockWise = isClockWise;
        }

        public Point2d Center { get; }
        public double Radius { get; }
        public double StartAngle { get; }
        public double EndAngle { get; }
        public Vector2d ReferenceVector { get; }
        public bool IsClockWise { get; }
        public Point2d StartPoint => PointAt(StartAngle);
        public Point2d EndPoint => PointAt(EndAngle);

        private Point2d PointAt(double angle)
        {
            double toPoint = ReferenceVector.Angle + (IsClockWise ? -angle : angle);
            return new Point2d(Center.X + Radius * Math.Cos(toPoint), Center.Y + Radius * Math.Sin(toPoint));
        }

        internal override Curve2d TransformedBy(Matrix3d m)
        {
            double turn = ReferenceVector.Angle + m.XAngle;
            return new CircularArc2d(Center.TransformBy(m), Radius * m.XScale, StartAngle, EndAngle, new Vector2d(Math.Cos(turn), Math.Sin(turn)), IsClockWise);
        }
    }

    public class Curve2dCollection : Collection<Curve2d>
    {
    }

    public class LineSegment3d
    {
        public LineSegment3d(Point3d start, Point3d end)
        {
            StartPoint = start;
            EndPoint = end;
        }

        public Point3d StartPoint { get; }
        public Point3d EndPoint { get; }
    }

    public class CircularArc3d
    {
        /// <summary>
        /// Only the two end points are kept, with no centre, radius or normal, unlike AutoCAD's
        /// CircularArc3d, which is built from three points or from a centre, normal and radius.
        /// </summary>
        public CircularArc3d(Point3d start, Point3d end)
        {
            StartPoint = start;
            EndPoint = end;
        }

        public Point3d StartPoint { get; }
        public Point3d EndPoint { get; }
    }
}

namespace Autodesk.AutoCAD.Colors
{
    public enum ColorMethod
    {
        ByColor = 194,
        ByAci = 195,
    }

    public class Color
    {
        public ColorMethod ColorMethod { get; private set; }
        public byte Red { get; private set; }
        public byte Green { get; private set; }
        public byte Blue { get; private set; }

        public static Color FromRgb(byte red, byte green, byte blue) =>
            new Color { ColorMethod = ColorMethod.ByColor, Red = red, Green = green, Blue = blue };
    }

    public struct EntityColor
    {
        public EntityColor(short colorIndex)
        {
            ColorIndex = colorIndex;
        }

        public short ColorIndex { get; }
    }
}
