// Stand-in for AutoCAD's entities (Autodesk.AutoCAD.DatabaseServices): each carries AutoCAD's
// class name, its layer, colour, line type and line weight, and moves by TransformBy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum LineWeight
    {
        ByLineWeightDefault = -3,
        ByBlock = -2,
        ByLayer = -1,
        LineWeight000 = 0,
        LineWeight005 = 5,
        LineWeight009 = 9,
        LineWeight013 = 13,
        LineWeight015 = 15,
        LineWeight018 = 18,
        LineWeight020 = 20,
        LineWeight025 = 25,
        LineWeight030 = 30,
        LineWeight035 = 35,
        LineWeight040 = 40,
        LineWeight050 = 50,
        LineWeight053 = 53,
        LineWeight060 = 60,
        LineWeight070 = 70,
        LineWeight080 = 80,
        LineWeight090 = 90,
        LineWeight100 = 100,
        LineWeight106 = 106,
        LineWeight120 = 120,
        LineWeight140 = 140,
        LineWeight158 = 158,
        LineWeight200 = 200,
        LineWeight211 = 211,
    }

    public struct Extents3d
    {
        public Extents3d(Point3d min, Point3d max)
        {
            MinPoint = min;
            MaxPoint = max;
        }

        public Point3d MinPoint { get; }
        public Point3d MaxPoint { get; }
    }

    public abstract class Entity : DBObject
    {
        private string layer = "0";

        protected Entity(string rxClassName) : base(rxClassName)
        {
        }

        /// <summary>
        /// A layer the drawing doesn't hold is refused.
        /// </summary>
        public string Layer
        {
            get => layer;
            set
            {
                Database db = Database ?? HostApplicationServices.WorkingDatabase;
                var layers = (LayerTable)db.LayerTableId.GetObject(OpenMode.ForRead);
                if (!layers.Has(value))
                    throw new ArgumentException("eKeyNotFound: " + value);
                layer = value;
            }
        }

        public int ColorIndex { get; set; } = 256;
        /// <summary>
        /// Color and ColorIndex are kept apart in this stub; in AutoCAD, setting either one changes
        /// the other.
        /// </summary>
        public Color Color { get; set; }
        public EntityColor EntityColor => new EntityColor((short)ColorIndex);
        public string Linetype { get; set; } = "ByLayer";
        public LineWeight LineWeight { get; set; } = LineWeight.ByLayer;

        /// <summary>
        /// Only CustomEntity gives extents in this stub; AutoCAD gives them for lines, circles,
        /// text and other entities with geometry.
        /// </summary>
        public virtual Extents3d? Bounds => null;

        public virtual void TransformBy(Matrix3d transform)
        {
        }

        /// <summary>
        /// Polyline keeps this throw in this stub, though AutoCAD explodes a polyline into lines
        /// and arcs.
        /// </summary>
        public virtual void Explode(DBObjectCollection entitySet)
        {
            throw new InvalidOperationException("eNotApplicable");
        }
    }

    public abstract class Curve : Entity
    {
        protected Curve(string rxClassName) : base(rxClassName)
        {
        }

        public virtual Point3d StartPoint { get; set; }
        public virtual Point3d EndPoint { get; set; }
    }

    public class DBPoint : Entity
    {
        public DBPoint(Point3d position) : base("AcDbPoint")
        {
            Position = position;
        }

        public Point3d Position { get; set; }

        public override void TransformBy(Matrix3d transform) => Position = Position.TransformBy(transform);
    }

    public class Line : Curve
    {
        public Line(Point3d start, Point3d end) : base("AcDbLine")
        {
            StartPoint = start;
            EndPoint = end;
        }

        public override void TransformBy(Matrix3d transform)
        {
            StartPoint = StartPoint.TransformBy(transform);
            EndPoint = EndPoint.TransformBy(transform);
        }
    }

    public class Circle : Curve
    {
        public Circle(Point3d center, Vector3d normal, double radius) : base("AcDbCircle")
        {
            Center = center;
            Normal = normal;
            Radius = radius;
        }

        public Point3d Center { get; set; }
        public Vector3d Normal { get; set; }
        public double Radius { get; set; }

        /// <summary>
        /// The normal is left as it is in this stub, unlike AutoCAD, which turns it with the
        /// circle.
        /// </summary>
        public override void TransformBy(Matrix3d transform)
        {
            Center = Center.TransformBy(transform);
            Radius *= transform.XScale;
        }
    }

    /// <summary>
    /// Angles are counter-clockwise about the normal from the X axis of the plane that
    /// Matrix3d.PlaneToWorld gives for it: in the XY plane, from X.
    /// </summary>
    public class Arc : Curve
    {
        public Arc(Point3d center, Vector3d normal, double radius, double startAngle, double endAngle) : this(center, radius, startAngle, endAngle)
        {
            Normal = normal;
        }

        public Arc(Point3d center, double radius, double startAngle, double endAngle) : base("AcDbArc")
        {
            Center = center;
            Radius = radius;
            StartAngle = startAngle;
            EndAngle = endAngle;
        }

        public Point3d Center { get; set; }
        public double Radius { get; set; }
        public double StartAngle { get; set; }
        public double EndAngle { get; set; }
        /// <summary>
        /// Read-only in this stub; AutoCAD lets an arc's normal be set.
        /// </summary>
        public Vector3d Normal { get; } = Vector3d.ZAxis;

        public double TotalAngle
        {
            get
            {
                double angle = (EndAngle - StartAngle) % (2 * Math.PI);
                return angle <= 0 ? angle + 2 * Math.PI : angle;
            }
        }

        public override Point3d StartPoint => PointAt(StartAngle);
        public override Point3d EndPoint => PointAt(EndAngle);

        private Point3d PointAt(double angle) =>
            new Point3d(Radius * Math.Cos(angle), Radius * Math.Sin(angle), 0).TransformBy(Matrix3d.Displacement(Center - new Point3d(0, 0, 0)) * Matrix3d.PlaneToWorld(Normal));

        public override void TransformBy(Matrix3d transform)
        {
            Center = Center.TransformBy(transform);
            Radius *= transform.XScale;
            StartAngle += transform.XAngle;
            EndAngle += transform.XAngle;
        }
    }

    public enum SegmentType
    {
        Line = 0,
        Arc = 1,
        Coincident = 2,
        Point = 3,
        Empty = 4,
    }

    /// <summary>
    /// A lightweight polyline: 2D vertices with bulges; segment i runs from vertex i to the next.
    /// </summary>
    public class Polyline : Curve
    {
        private List<Point2d> points = new List<Point2d>();
        private List<double> bulges = new List<double>();

        public Polyline() : base("AcDbPolyline")
        {
        }

        public Polyline(int vertices) : this()
        {
        }

        public int NumberOfVertices => points.Count;
        public bool Closed { get; set; }
        public double ConstantWidth { get; set; }

        /// <summary>
        /// The widths are dropped in this stub; AutoCAD keeps a start and end width for each
        /// vertex.
        /// </summary>
        public void AddVertexAt(int index, Point2d point, double bulge, double startWidth, double endWidth)
        {
            points.Insert(index, point);
            bulges.Insert(index, bulge);
        }

        public Point2d GetPoint2dAt(int index) => points[index];
        public Point3d GetPoint3dAt(int index) => new Point3d(points[index].X, points[index].Y, 0);
        public double GetBulgeAt(int index) => bulges[index];

        private int Next(int index) => index + 1 < points.Count ? index + 1 : (Closed ? 0 : -1);

        public SegmentType GetSegmentType(int index)
        {
            int next = Next(index);
            if (next < 0 || GetPoint3dAt(index).DistanceTo(GetPoint3dAt(next)) == 0)
                return SegmentType.Point;
            return bulges[index] == 0 ? SegmentType.Line : SegmentType.Arc;
        }

        public LineSegment3d GetLineSegmentAt(int index) => new LineSegment3d(GetPoint3dAt(index), GetPoint3dAt(Next(index)));
        /// <summary>
        /// Only the end points are kept in this stub; AutoCAD's arc segment also carries the centre
        /// and radius that the bulge gives.
        /// </summary>
        public CircularArc3d GetArcSegmentAt(int index) => new CircularArc3d(GetPoint3dAt(index), GetPoint3dAt(Next(index)));

        public override Point3d StartPoint => GetPoint3dAt(0);
        public override Point3d EndPoint => GetPoint3dAt(Closed ? 0 : points.Count - 1);

        public override void TransformBy(Matrix3d transform)
        {
            for (int i = 0; i < points.Count; i++)
                points[i] = points[i].TransformBy(transform);
        }

        internal override DBObject Copy()
        {
            var copy = (Polyline)base.Copy();
            copy.points = new List<Point2d>(points);
            copy.bulges = new List<double>(bulges);
            return copy;
        }
    }

    public class Vertex2d : Entity
    {
        public Vertex2d(Point3d position, double bulge, double startWidth, double endWidth, double tangent) : base("AcDb2dVertex")
        {
            Position = position;
            Bulge = bulge;
        }

        public Point3d Position { get; set; }
        public double Bulge { get; set; }
    }

    /// <summary>
    /// An old-style 2D polyline: its vertices are objects of the database, enumerated by id.
    /// </summary>
    public class Polyline2d : Curve, IEnumerable
    {
        private readonly List<Vertex2d> vertices = new List<Vertex2d>();

        public Polyline2d() : base("AcDb2dPolyline")
        {
        }

        public bool Closed { get; set; }

        public ObjectId AppendVertex(Vertex2d vertex)
        {
            vertices.Add(vertex);
            return Database.Attach(vertex, ObjectId);
        }

        public IEnumerator GetEnumerator() => vertices.Select(v => v.ObjectId).ToList().GetEnumerator();
    }

    public enum TextHorizontalMode
    {
        TextLeft = 0,
        TextCenter = 1,
        TextRight = 2,
        TextAlign = 3,
        TextMid = 4,
        TextFit = 5,
    }

    public enum TextVerticalMode
    {
        TextBase = 0,
        TextBottom = 1,
        TextVerticalMid = 2,
        TextTop = 3,
    }

    public class DBText : Entity
    {
        public DBText() : this("AcDbText")
        {
        }

        protected DBText(string rxClassName) : base(rxClassName)
        {
        }

        public Point3d Position { get; set; }
        public Point3d AlignmentPoint { get; set; }
        public string TextString { get; set; }
        public double Height { get; set; }
        public double Rotation { get; set; }
        public double WidthFactor { get; set; } = 1;
        public Vector3d Normal { get; set; } = Vector3d.ZAxis;
        public TextHorizontalMode HorizontalMode { get; set; }
        public TextVerticalMode VerticalMode { get; set; }

        public override void TransformBy(Matrix3d transform)
        {
            Position = Position.TransformBy(transform);
            AlignmentPoint = AlignmentPoint.TransformBy(transform);
            Rotation += transform.XAngle;
            Height *= transform.XScale;
        }
    }

    public class AttributeReference : DBText
    {
        public AttributeReference() : base("AcDbAttribute")
        {
        }
    }

    public class AttributeDefinition : DBText
    {
        public AttributeDefinition() : base("AcDbAttributeDefinition")
        {
        }
    }

    public enum AttachmentPoint
    {
        TopLeft = 1,
        TopCenter = 2,
        TopRight = 3,
        MiddleLeft = 4,
        MiddleCenter = 5,
        MiddleRight = 6,
        BottomLeft = 7,
        BottomMid = 8,
        BottomRight = 9,
    }

    public class MText : Entity
    {
        public MText() : base("AcDbMText")
        {
        }

        public Point3d Location { get; set; }
        public string Contents { get; set; }
        /// <summary>
        /// Gives the contents with their format codes; AutoCAD's Text strips them.
        /// </summary>
        public string Text => Contents;
        public double TextHeight { get; set; }
        public double Height { get; set; }
        public double Rotation { get; set; }
        public Vector3d Normal { get; set; } = Vector3d.ZAxis;
        public AttachmentPoint Attachment { get; set; } = AttachmentPoint.TopLeft;

        public override void TransformBy(Matrix3d transform)
        {
            Location = Location.TransformBy(transform);
            Rotation += transform.XAngle;
            TextHeight *= transform.XScale;
        }
    }

    public class AttributeCollection : IEnumerable
    {
        private readonly BlockReference owner;
        private readonly List<AttributeReference> attributes = new List<AttributeReference>();

        internal AttributeCollection(BlockReference owner)
        {
            this.owner = owner;
        }

        public ObjectId AppendAttribute(AttributeReference attribute)
        {
            attributes.Add(attribute);
            return owner.Database.Attach(attribute, owner.ObjectId);
        }

        public IEnumerator GetEnumerator() => attributes.Select(a => a.ObjectId).ToList().GetEnumerator();
    }

    /// <summary>
    /// A placed block: its BlockTransform takes the block's entities to their place.
    /// </summary>
    public class BlockReference : Entity
    {
        public BlockReference(Point3d position, ObjectId blockTableRecord) : base("AcDbBlockReference")
        {
            Position = position;
            BlockTableRecord = blockTableRecord;
            AttributeCollection = new AttributeCollection(this);
        }

        public Point3d Position { get; set; }
        public double Rotation { get; set; }
        public Scale3d ScaleFactors { get; set; } = new Scale3d(1, 1, 1);
        public ObjectId BlockTableRecord { get; }
        public AttributeCollection AttributeCollection { get; private set; }

        public string Name => ((BlockTableRecord)BlockTableRecord.GetObject(OpenMode.ForRead)).Name;

        public Matrix3d BlockTransform =>
            Matrix3d.Displacement(new Vector3d(Position.X, Position.Y, Position.Z))
            * Matrix3d.Rotation(Rotation, Vector3d.ZAxis, new Point3d(0, 0, 0))
            * Matrix3d.Scaling(ScaleFactors);

        /// <summary>
        /// Takes the placement the transform gives: position, turn about Z and a scale on each axis.
        /// </summary>
        public override void TransformBy(Matrix3d transform)
        {
            Matrix3d placed = transform * BlockTransform;
            Position = new Point3d(0, 0, 0).TransformBy(placed);
            Rotation = placed.XAngle;
            ScaleFactors = new Scale3d(placed.XScale, new Vector3d(0, 1, 0).TransformBy(placed).Length, new Vector3d(0, 0, 1).TransformBy(placed).Length);
        }

        /// <summary>
        /// Copies of the block's entities, outside the database, placed by BlockTransform.
        /// </summary>
        public override void Explode(DBObjectCollection entitySet)
        {
            foreach (ObjectId id in (BlockTableRecord)BlockTableRecord.GetObject(OpenMode.ForRead))
            {
                var copy = (Entity)id.GetObject(OpenMode.ForRead).Copy();
                copy.TransformBy(BlockTransform);
                entitySet.Add(copy);
            }
        }

        internal override DBObject Copy()
        {
            var copy = (BlockReference)base.Copy();
            copy.AttributeCollection = new AttributeCollection(copy);
            return copy;
        }
    }

    /// <summary>
    /// An entity of another application's class, as AutoCAD holds it: its class name, its
    /// Properties palette values, its extents and the pieces it explodes into.
    /// </summary>
    public class CustomEntity : Curve
    {
        public CustomEntity(string rxClassName) : base(rxClassName)
        {
        }

        public List<KeyValuePair<string, object>> PaletteValues { get; } = new List<KeyValuePair<string, object>>();
        public List<Entity> Pieces { get; } = new List<Entity>();
        public Extents3d? Extents { get; set; }

        public override Extents3d? Bounds => Extents;

        public override void Explode(DBObjectCollection entitySet)
        {
            foreach (Entity piece in Pieces)
                entitySet.Add(piece.Copy());
        }
    }
}
