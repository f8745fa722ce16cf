/*
 * Converts AutoCAD database objects into the NSGeo geometry model and packs them as NSGeoMessage
 * values through DordaVel.NSObj_To_Proto. GetCadObjBuf picks a converter from the object's runtime
 * class name. Each converter copies the shape and records layer, color and line style as user
 * strings. GetCadObjBuf then moves the result by the caller's origin transform before packing it.
 * Block references are read recursively: attribute references and the definition's entities,
 * already placed in world coordinates, become block members, and nested references become nested
 * blocks. Several steps open objects through transactions, so calls need a readable drawing
 * database.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using NSGeo.Geometry;
using NSSynchronize;
using System;
using Document = Autodesk.AutoCAD.ApplicationServices.Document;
using DBObject = Autodesk.AutoCAD.DatabaseServices.DBObject;
using Polyline = Autodesk.AutoCAD.DatabaseServices.Polyline;
using ColorMethod = Autodesk.AutoCAD.Colors.ColorMethod;
using Point3d = NSGeo.Geometry.Point3d;
using Autodesk.AutoCAD.ApplicationServices;
using System.Collections.Generic;
using DordaVel;
using NSGeo.DocObjects;
using Newtonsoft.Json;
using Curve = Autodesk.AutoCAD.DatabaseServices.Curve;
using Hatch = Autodesk.AutoCAD.DatabaseServices.Hatch;
using Line = Autodesk.AutoCAD.DatabaseServices.Line;
using Circle = Autodesk.AutoCAD.DatabaseServices.Circle;
using Arc = Autodesk.AutoCAD.DatabaseServices.Arc;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;
using Vector3d = NSGeo.Geometry.Vector3d;
using Plane = NSGeo.Geometry.Plane;
using Exception = System.Exception;
using TextVerticalAlignment = NSGeo.DocObjects.TextVerticalAlignment;
using TextHorizontalAlignment = NSGeo.DocObjects.TextHorizontalAlignment;
using Autodesk.AutoCAD.Runtime;
using NSGeo;
using BlockTableRecord = Autodesk.AutoCAD.DatabaseServices.BlockTableRecord;
using System.Linq;

namespace NSCADSlot
{
    /// <summary>
    /// Holds no state; each method works from its arguments, plus the current document and database
    /// for blocks.
    /// </summary>
    public static  class GetStringBuf
    {
      

        /// <summary>
        /// Dispatch is on the RX class name string rather than the .NET type, so any class name not
        /// listed below falls to the default and the freshly constructed empty NSGeoMessage is
        /// returned.
        /// </summary>
        public static NSGeoMessage GetCadObjBuf(DBObject cadObj, NSGeo.Geometry.Transform originTransform)
        {
            string cadObjType = cadObj.GetRXClass().Name;
            NSGeoMessage geoMsg = new NSGeoMessage();
            switch (cadObjType)
            {
                case "AcDbPoint":
                    var DBpoint = (DBPoint)cadObj;
                    var point = TransToNSCommonObj(DBpoint);
                    point.Transform(originTransform);
                    geoMsg = DordaVel.NSObj_To_Proto.NSPoint2Proto(point);
                    break;
                case "AcDbLine":
                    var DBLine = (Line)cadObj;
                    var commonLine = TransToNSCommonObj(DBLine);
                    commonLine.Transform(originTransform);
                    geoMsg = DordaVel.NSObj_To_Proto.NSCurve2Proto(commonLine);

                    break;
                case "AcDbCircle":
                    var DBCircle = (Circle)cadObj;
                    var commonCircle = TransToNSCommonObj(DBCircle);
                    commonCircle.Transform(originTransform);
                    geoMsg = DordaVel.NSObj_To_Proto.NSCurve2Proto(commonCircle);
                    break;
                case "AcDbArc":
                    var DBArc_ = (Arc)cadObj;
                    var commonArc = TransToNSCommonObj(DBArc_);
                    commonArc.Transform(originTransform);
                    geoMsg = DordaVel.NSObj_To_Proto.NSCurve2Proto(commonArc);
                    break;
                case "AcDbPolyline":
                    var DbPolyline = (Polyline)cadObj;
                    var commonPolyline = TransToNSCommonObj(DbPolyline);
                    commonPolyline.Transform(originTransform);
                    geoMsg = DordaVel.NSObj_To_Proto.NSCurve2Proto(commonPolyline);
                    break;
                // A 2D polyline is first rebuilt as a lightweight Polyline so it goes through the
                // same polyline converter and its bulge-to-arc handling.
                case "AcDb2dPolyline":
                    Polyline polyline = TransPolyline2d((Polyline2d)cadObj);
                    var is2dPolyline = TransToNSCommonObj(polyline);
                    is2dPolyline.Transform(originTransform);
                    geoMsg = DordaVel.NSObj_To_Proto.NSCurve2Proto(is2dPolyline);
                    break;
                case "AcDbMText":
                    var DBMText = (MText)cadObj;
                    var mText = TransToNSCommonObj(DBMText);
                    mText.Transform(originTransform);
                    geoMsg = DordaVel.NSObj_To_Proto.NSText2Proto(mText);
                    break;
                case "AcDbText":
                    var DBText = (DBText)cadObj;
                    var text = TransToNSCommonObj(DBText);
                    text.Transform(originTransform);
                    geoMsg = DordaVel.NSObj_To_Proto.NSText2Proto(text);
                    break;
                case "AcDbHatch":
                    var dbhatch = (Hatch)cadObj;
                    var hatch = TransToNSCommonObj(dbhatch);
                    hatch.Transform(originTransform);
                    geoMsg = DordaVel.NSObj_To_Proto.NSCadHatch2Proto(hatch);
                    break;
                // The block converter applies originTransform to every member itself; the
                // insertion point is converted separately, moved by the same transform and stored
                // as the block location.
                case "AcDbBlockReference":
                    var DBBlkREF = (BlockReference)cadObj;
                    var blkref = TransToNSCommonObj(DBBlkREF, originTransform);
                    NSGeo.Geometry.Point3d loc = TransCadPoint(DBBlkREF.Position);
                    loc.Transform(originTransform);
                    blkref.SetBlockLocation(loc);
                    geoMsg = DordaVel.NSObj_To_Proto.NSBlock2Proto(blkref);
                    break;
                // The object is exploded into temporary pieces and only AcDbText pieces are
                // converted; geoMsg is reassigned for each, so the returned message holds the last
                // text piece, and with no text pieces the empty message stays.
                case "TDbText":
                    var tdbText = cadObj as Entity;
                    DBObjectCollection dbObjectCollections = new DBObjectCollection();
                    tdbText.Explode(dbObjectCollections);
                    foreach (DBObject dO in dbObjectCollections)
                    {
                        switch (dO.GetRXClass().Name)
                        {
                            case "AcDbText":
                                var textDbText = TransToNSCommonObj(dO as DBText);
                                textDbText.Transform(originTransform);
                                geoMsg = DordaVel.NSObj_To_Proto.NSText2Proto(textDbText);
                                break;
                            default:
                                break;
                        }
                    }

                    break;
                default:
                    break;


            }
            return geoMsg;
        }
        /// <summary>
        /// Copies the pattern scale, name and angle, then turns every boundary loop into NSGeo
        /// curves. Polyline loops go through the polyline converter; other loops are read edge by
        /// edge.
        /// </summary>
        private static DordaVel.NSCadHatch TransToNSCommonObj(Hatch hatch)
        {
            DordaVel.NSCadHatch hatch_ = new DordaVel.NSCadHatch();
            hatch_.Scale = hatch.PatternScale;
            hatch_.HatchType = hatch.PatternName;
            hatch_.Angle = hatch.PatternAngle;
            List<NSGeo.Geometry.Curve> boundarys = new List<NSGeo.Geometry.Curve>();
            if (hatch != null)
            {
                for (int i = 0; i < hatch.NumberOfLoops; i++)
                {
                    var loop = hatch.GetLoopAt(i);
                    if (loop.IsPolyline)
                    {
                        // Polyline loop vertices are 2D points with bulges; they are rebuilt into
                        // a temporary Polyline, with zero widths, so the polyline converter turns
                        // each bulge into an arc.
                        var bps = new Polyline(loop.Polyline.Count);
                        for (int h = 0; h < loop.Polyline.Count; h++)
                        {
                            var bpv = loop.Polyline[h];
                            var bulge = bpv.Bulge;
                            bps.AddVertexAt(h, bpv.Vertex, bulge, 0, 0);
                        }
                        boundarys.Add(TransToNSCommonObj(bps));
                    }
                    else
                    {
                        foreach (var geCurve in loop.Curves)
                        {
                            if (geCurve is Autodesk.AutoCAD.Geometry.LineSegment2d)
                            {
                                var line2d = geCurve as Autodesk.AutoCAD.Geometry.LineSegment2d;
                                // Hatch edges are 2D, so each line edge is lifted to Z = 0.
                                var line = new Line(new Autodesk.AutoCAD.Geometry.Point3d(line2d.StartPoint.X, line2d.StartPoint.Y, 0), new Autodesk.AutoCAD.Geometry.Point3d(line2d.EndPoint.X, line2d.EndPoint.Y, 0));
                                boundarys.Add(TransToNSCommonObj(line));
                            }
                            else if (geCurve is Autodesk.AutoCAD.Geometry.CircularArc2d)
                            {
                                var arc = geCurve as Autodesk.AutoCAD.Geometry.CircularArc2d;
                                // An edge whose sweep is within 1e-6 of 2π, e.g. start 0 and end
                                // 6.2831853, is treated as a full circle and built with a Z-axis
                                // normal.
                                if (Math.Abs(arc.EndAngle - arc.StartAngle - Math.PI * 2.0) < 0.000001)
                                {
                                    var circle = new Circle(new Autodesk.AutoCAD.Geometry.Point3d(arc.Center.X, arc.Center.Y, 0), Autodesk.AutoCAD.Geometry.Vector3d.ZAxis, arc.Radius);//Z方向
                                    boundarys.Add(TransToNSCommonObj(circle));
                                }
                                else
                                {
                                    // An Arc turns counter-clockwise, so a clockwise edge is taken from its end.
                                    Autodesk.AutoCAD.Geometry.Point2d from = arc.IsClockWise ? arc.EndPoint : arc.StartPoint, to = arc.IsClockWise ? arc.StartPoint : arc.EndPoint;
                                    // Angles come from the vectors center→from and center→to.
                                    // Example: center (0,0), a clockwise edge from (1,0) to (0,1)
                                    // gives from = (0,1) at π/2 and to = (1,0) at 0, so the Arc
                                    // runs counter-clockwise from π/2 round to 0, a 3π/2 sweep
                                    // covering the same points.
                                    var ap = new Arc(new Autodesk.AutoCAD.Geometry.Point3d(arc.Center.X, arc.Center.Y, 0), arc.Radius, (from - arc.Center).Angle, (to - arc.Center).Angle);
                                    boundarys.Add(TransToNSCommonObj(ap));
                                }
                            }
                            else
                            {
                                //elliptical处理，暂不处理
                            }
                        }
                    }
                }
                // All curves from all loops go into one flat list, so the list itself does not
                // mark where one loop ends and the next begins.
                hatch_.SetHatchLoopCurve(boundarys);
            }
           
            // Only these three keys are stored for hatches, unlike SaveUserString, which also
            // writes LineWeight and EntityColor.
            hatch_.SetUserString("Layer", hatch.Layer.ToString());
            hatch_.SetUserString("ColorIndex", hatch.ColorIndex.ToString());
            hatch_.SetUserString("LineType", hatch.Linetype.ToString());
            return hatch_;
        }

        /// <summary>
        /// Builds an in-memory lightweight Polyline with the same vertices, bulges, closure and
        /// display properties as a Polyline2d.
        /// </summary>
        private static Polyline TransPolyline2d(Polyline2d cadObj)
        {
            var polyline = new Polyline();
            // Enumerating a Polyline2d yields vertex ObjectIds that must be opened, so a
            // transaction is started on the polyline's own database.
            using (var t = cadObj.Database.TransactionManager.StartTransaction())
            {
                foreach (ObjectId i in cadObj)
                {
                    var ve = (Vertex2d)t.GetObject(i, OpenMode.ForRead);
                    // Each vertex is appended at the current end index, which keeps the original
                    // order; only X and Y of the position are kept, and widths are set to zero.
                    polyline.AddVertexAt(polyline.NumberOfVertices, new Autodesk.AutoCAD.Geometry.Point2d(ve.Position.X, ve.Position.Y), ve.Bulge, 0, 0);
                }
                polyline.Layer = cadObj.Layer;
                polyline.ColorIndex = cadObj.ColorIndex;
                polyline.Linetype = cadObj.Linetype;
                polyline.LineWeight = cadObj.LineWeight;
                // Copying Closed matters, because the polyline converter later relies on the
                // segment types, and only a closed polyline has a segment back from the last
                // vertex to the first.
                polyline.Closed = cadObj.Closed;
                t.Commit();
            }
           
            return polyline;
        }

        /// <summary>
        /// 将CAD中的块读取到NSBlock类型的数据中
        /// </summary>
        /// <param name="blk"></param>
        /// <param name="originTransform"></param>
        /// <returns></returns>
        private static DordaVel.NSCadBlockRef TransToNSCommonObj(BlockReference blk, NSGeo.Geometry.Transform originTransform)
        {
            // Reads a block reference into an NSCadBlockRef named after the reference: attribute
            // references first, then every entity of the definition in world placement, each moved
            // by originTransform, with nested references recursed into as nested blocks.
            DordaVel.NSCadBlockRef cadblock = new DordaVel.NSCadBlockRef( blk.Name);
            Document doc = CADBasic.GetCurDoc();
            Database db = CADBasic.GetCurDb();
            cadblock.Rotation = blk.Rotation;
            ObjectId id = blk.BlockTableRecord;
            cadblock.SetUserString("Layer", blk.Layer.ToString());
            cadblock.SetUserString("ColorIndex", blk.ColorIndex.ToString());
            cadblock.SetUserString("LineType", blk.Linetype.ToString());

            // The attribute objects are opened through this transaction, and it stays open while
            // GetEntitiesWithinBlock runs, whose GetObject calls rely on an active top
            // transaction. It is disposed without Commit, which in AutoCAD aborts it and so also
            // undoes any clones made while it was open.
            using (Transaction tran = db.TransactionManager.StartTransaction())
            {
                BlockTableRecord btr = tran.GetObject(id, OpenMode.ForRead) as BlockTableRecord;
                AttributeCollection attrCol = blk.AttributeCollection;
                // Attribute values are taken from the reference's AttributeReference objects,
                // which hold the text actually shown on this instance.
                foreach (ObjectId attId in attrCol)
                {
                    AttributeReference attRef = tran.GetObject(attId, OpenMode.ForRead) as AttributeReference;
                    var attr_ = TransToNSCommonObj(attRef);
                    attr_.Transform(originTransform);
                    cadblock.AddToBlock(attr_);
                }
                // The document lock covers the child enumeration, which may deep-clone entities
                // into the database and open them for write.
                using (doc.LockDocument())
                //1--获取图块内图元
                //参考： https://adndevblog.typepad.com/autocad/2013/10/get-list-of-entities-within-a-block-definition.html
                foreach (Entity ent in GetEntitiesWithinBlock(blk))
                {
                    // Plain entities are converted here. Anything that is a BlockReference goes to
                    // the else branch and is handled recursively.
                    if (ent != null && ent as BlockReference == null)
                    {
                        switch (ent)
                        {
                            case DBPoint DBpoint:
                                NSGeo.Geometry.Point tBlockPoint = TransToNSCommonObj(DBpoint);
                                tBlockPoint.Transform(originTransform);
                                cadblock.AddToBlock(tBlockPoint);
                                break;
                            case Line DBLine:
                                var commonLine = TransToNSCommonObj(DBLine);
                                commonLine.Transform(originTransform);
                                cadblock.AddToBlock(commonLine);
                                break;
                            case MText DBMText:
                                var mText = TransToNSCommonObj(DBMText);
                                mText.Transform(originTransform);
                                cadblock.AddToBlock(mText);
                                break;
                            // AttributeDefinition derives from DBText, so this case must stay
                            // above the DBText case; definitions are skipped because their values
                            // are already taken from the attribute references above.
                            case AttributeDefinition attr:
                                break;

                            case DBText text:
                                var text_ = TransToNSCommonObj(text);
                                text_.Transform(originTransform);
                                cadblock.AddToBlock(text_);
                                break;
                            case Circle dbCircle:
                                var commonCircle = TransToNSCommonObj(dbCircle);
                                commonCircle.Transform(originTransform);
                                cadblock.AddToBlock(commonCircle);
                                break;
                            case Polyline dbPolyline:
                                var commonPolyline = TransToNSCommonObj(dbPolyline);
                                commonPolyline.Transform(originTransform);
                                cadblock.AddToBlock(commonPolyline);
                                break;
                           
                            case Arc arc:
                                var commonArc = TransToNSCommonObj(arc);
                                commonArc.Transform(originTransform);
                                cadblock.AddToBlock(commonArc);
                                break;
                            // The hatch converter reads the pattern and loop edges; the hatch is
                            // then moved like every other member.
                            case Hatch hatch:
                                var hatch_ = TransToNSCommonObj(hatch);
                                
                                hatch_.Transform(originTransform);
                                cadblock.AddToBlock(hatch_);
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        // The nested reference already carries the parent's placement, because
                        // GetEntitiesWithinBlock transformed it, so the same originTransform is
                        // passed down. Nested blocks get no SetBlockLocation call here.
                        cadblock.AddNestedBlock(TransToNSCommonObj(ent as BlockReference, originTransform));
                    }
                }


            }

            return cadblock;
        }
        /// <summary>
        /// Yields the entities of the block definition placed as the reference shows them in world
        /// coordinates, either by exploding or by deep-cloning and transforming copies.
        /// </summary>
        private static IEnumerable<Entity> GetEntitiesWithinBlock(BlockReference br)
        {
            var blkTransform = br.BlockTransform;
            // IsUniscaledOrtho is false when the transform has unequal axis scales or skew.
            // Explode then returns new in-memory entities, already transformed, that are not added
            // to the database.
            if (!blkTransform.IsUniscaledOrtho())
            {
                DBObjectCollection entities = new DBObjectCollection();
                br.Explode(entities);
                foreach (var ent in entities)
                {
                    yield return ent as Entity;
                }
            }
            else
            {
                ObjectId id = br.BlockTableRecord;
                // id.GetObject opens through the database's top transaction, such as the one
                // started by the caller.
                BlockTableRecord btr = (BlockTableRecord)id.GetObject(OpenMode.ForRead);

                var ids = btr.Cast<ObjectId>().ToArray();

                if (ids == null || ids.Count() == 0)
                {
                    yield break;
                }

                var ids2 = new ObjectIdCollection(ids);

                IdMapping mapping = new IdMapping();

                // Copies the definition's entities into the space that owns the reference. With
                // deferred translation off, the clones are database-resident objects that live in
                // the caller's open transaction.
                br.Database.DeepCloneObjects(ids2, br.OwnerId, mapping, false);

                foreach (IdPair pair in mapping)
                {
                    // IsPrimary with IsCloned keeps only the objects that were asked for in ids2,
                    // not objects cloned along with them.
                    if (pair.IsCloned && pair.IsPrimary)
                    {
                        Entity entity = null;
                        try
                        {
                            id = pair.Value;
                            entity = (Entity)id.GetObject(OpenMode.ForWrite);
                            // Applying BlockTransform moves each copy from definition coordinates
                            // to where the reference displays it, matching the coordinates the
                            // explode path gives.
                            entity.TransformBy(br.BlockTransform);
                        }
                        catch (Exception )
                        {
                        }
                        // A failure to open, cast or transform any clone ends the whole
                        // enumeration, so the entities after it are not yielded.
                        if (entity == null)
                        {
                            yield break;
                        }

                        yield return entity;
                        entity = null;
                    }
                }

                yield break;
            }


        }

        /// <summary>
        /// Packs a selection box as JSON: the three AutoCAD points are copied into NSGeo points and
        /// stored on an NSCadSelectionBox.
        /// </summary>
        public static NSGeoMessage TransSelectBoxToGeoMessage(Autodesk.AutoCAD.Geometry.Point3d pointOrigin, Autodesk.AutoCAD.Geometry.Point3d pointCorner, Autodesk.AutoCAD.Geometry.Point3d refOrigin)
        {
            var nsCadselection = new NSCadSelectionBox();
            nsCadselection.SetSelectionBox(TransCadPoint(pointOrigin), TransCadPoint(pointCorner), TransCadPoint(refOrigin));

            var box = JsonConvert.SerializeObject(nsCadselection);
            // GeoType 1000 marks this message as a selection box, with the JSON in GeoBuf and
            // empty Layer and TextContent.
            NSGeoMessage msg = new NSGeoMessage() { GeoType=1000,GeoBuf=box, Layer = "", TextContent = "" };
            return msg;
        }

        #region DBObjects TO GeoObjects
        /// <summary>
        /// Copies the point position, then attaches the entity's display properties as user
        /// strings.
        /// </summary>
        public static NSGeo.Geometry.Point TransToNSCommonObj(Autodesk.AutoCAD.DatabaseServices.DBPoint cadPoint)
        {

            NSGeo.Geometry.Point point = new NSGeo.Geometry.Point(TransCadPoint(cadPoint.Position));
            point = SaveUserString(cadPoint, point) as NSGeo.Geometry.Point;
            return point;
        }
        public static NSGeo.Geometry.Curve TransToNSCommonObj(Autodesk.AutoCAD.DatabaseServices.Line line)
        {
            Point3d startPoint = new Point3d(line.StartPoint.X, line.StartPoint.Y, line.StartPoint.Z);
            Point3d endPoint = new Point3d(line.EndPoint.X, line.EndPoint.Y, line.EndPoint.Z);
            // Coordinates are copied one by one, including Z.
            NSGeo.Geometry.Curve lineCurve = new NSGeo.Geometry.LineCurve(startPoint, endPoint);
            lineCurve = SaveUserString(line, lineCurve) as NSGeo.Geometry.Curve;
            return lineCurve;
        }

        public static NSGeo.Geometry.Curve TransToNSCommonObj(Autodesk.AutoCAD.DatabaseServices.Circle circle)
        {
            var point = new Point3d(circle.Center.X, circle.Center.Y, circle.Center.Z);
            // Only the center and radius are carried over; the circle's normal is not used, so the
            // circle lies in the NSGeo Circle's default plane.
            var circleModel = new NSGeo.Geometry.Circle(point, circle.Radius);
            var arcCurve = new NSGeo.Geometry.ArcCurve(circleModel);
            return (NSGeo.Geometry.Curve)SaveUserString(circle, arcCurve);
        }

        public static NSGeo.Geometry.Curve TransToNSCommonObj(Autodesk.AutoCAD.DatabaseServices.Arc arc)
        {
            var center = new Point3d(arc.Center.X, arc.Center.Y, arc.Center.Z);

            // The plane passes through the center with the arc's normal; the sweep is TotalAngle,
            // the counter-clockwise span from StartAngle to EndAngle. For example, start π/2 and
            // end π give π/2.
            NSGeo.Geometry.Curve arcCurve = new NSGeo.Geometry.ArcCurve(new NSGeo.Geometry.Arc(center, arc.Radius, arc.TotalAngle)
            {
                Plane = new Plane(center, new Vector3d(new Point3d(arc.Normal.X, arc.Normal.Y, arc.Normal.Z))),
                StartAngle = arc.StartAngle,
                Angle = arc.TotalAngle
            });
            arcCurve = SaveUserString(arc, arcCurve) as NSGeo.Geometry.Curve;
            return arcCurve;
        }

        /// <summary>
        /// Converts each polyline segment into a line or arc curve and joins them in vertex order
        /// into a PolyCurve carrying the entity's user strings.
        /// </summary>
        public static NSGeo.Geometry.Curve TransToNSCommonObj(Autodesk.AutoCAD.DatabaseServices.Polyline pl)
        {
            int count = pl.NumberOfVertices;
            bool hasBulge = false;
            List<NSGeo.Geometry.Curve> segments = new List<NSGeo.Geometry.Curve>();
            for (int i = 0; i < count; i++)
            {

                // Segment i runs from vertex i to vertex i+1, or back to vertex 0 on a closed
                // polyline.
                var polylineSegment = pl.GetSegmentType(i);

                if (polylineSegment == SegmentType.Line)
                {
                    var LineSegment = pl.GetLineSegmentAt(i);
                    Point3d startPoint = TransCadPoint(LineSegment.StartPoint);
                    Point3d endPoint = TransCadPoint(LineSegment.EndPoint);
                    segments.Add(new NSGeo.Geometry.LineCurve(startPoint, endPoint));
                }
                else if (polylineSegment == SegmentType.Arc)
                {
                    hasBulge = true;
                    var bulge = pl.GetBulgeAt(i);
                    var ArcSegment = pl.GetArcSegmentAt(i);
                    Point3d startPoint = new Point3d(ArcSegment.StartPoint.X, ArcSegment.StartPoint.Y, ArcSegment.StartPoint.Z);
                    Point3d endPoint = new Point3d(ArcSegment.EndPoint.X, ArcSegment.EndPoint.Y, ArcSegment.EndPoint.Z);
                    // The arc is rebuilt from its start, its start tangent and its end, so the
                    // bulge sign sets which way the tangent points.
                    var bulgeCenter = GetPolylineBulgeCenter(startPoint, endPoint, bulge);
                    // (-y, x) is the radius vector rotated +90°, the counter-clockwise tangent; a
                    // negative bulge flips it. Example: start (0,0), end (2,0), bulge 1 gives
                    // center (1,0), radius vector (-1,0) and tangent (0,-1), so the arc dips
                    // through (1,-1).
                    var dir = (bulge / Math.Abs(bulge)) * new Vector3d(-(startPoint - bulgeCenter).Y, (startPoint - bulgeCenter).X, 0);
                    var thisArc = new NSGeo.Geometry.Arc(startPoint, dir, endPoint);
                    segments.Add(new NSGeo.Geometry.ArcCurve(thisArc));
                }
                else if (polylineSegment == SegmentType.Point)
                {

                }
            }
            NSGeo.Geometry.PolyCurve polyCurve;
            // Both branches append the collected segments in vertex order.
            if (hasBulge)
            {
                polyCurve = new NSGeo.Geometry.PolyCurve();
                for (int i = 0; i < segments.Count; i++)
                {
                    polyCurve.AppendSegment(segments[i]);
                }
            }
            else
            {
                polyCurve = new NSGeo.Geometry.PolyCurve();
                for (int i = 0; i < segments.Count; i++)
                {
                    polyCurve.AppendSegment(segments[i]);
                }
            }
            // SaveUserString returns the same instance, so this cast gets back the PolyCurve built
            // above.
            polyCurve = SaveUserString(pl, polyCurve) as NSGeo.Geometry.PolyCurve;
            return polyCurve;
        }
        /// <summary>
        /// Bulge b is tan of a quarter of the included angle, and the center lies on the chord's
        /// perpendicular bisector, offset by (1/b − b)/4 times the chord length. Example: (0,0) to
        /// (2,0) with b = 0.5 gives t2 = 0.75 and center (1, 0.75), radius 1.25. Z is forced to 0,
        /// and b must be nonzero.
        /// </summary>
        private static NSGeo.Geometry.Point3d GetPolylineBulgeCenter(NSGeo.Geometry.Point3d startPoint, NSGeo.Geometry.Point3d endPoint, double thisBulge)
        {
            var t = 1 / thisBulge - thisBulge;
            double t2 = 0.5 * t;
            return new NSGeo.Geometry.Point3d { X = 0.5 * (startPoint.X + endPoint.X - (endPoint.Y - startPoint.Y) * t2), Y = 0.5 * (startPoint.Y + endPoint.Y + (endPoint.X - startPoint.X) * t2), Z = 0 };
        }
        /// <summary>
        /// Copies X, Y and Z into the NSGeo point type.
        /// </summary>
        public static NSGeo.Geometry.Point3d TransCadPoint(Autodesk.AutoCAD.Geometry.Point3d point3d)
        {
            return new NSGeo.Geometry.Point3d(point3d.X, point3d.Y, point3d.Z);
        }

        /// <summary>
        /// Places the text on a world-aligned plane at the MText location, then rotates it. No
        /// attachment or alignment is carried over for MText.
        /// </summary>
        public static NSGeo.Geometry.TextEntity TransToNSCommonObj(Autodesk.AutoCAD.DatabaseServices.MText mText)
        {
            Point3d point = new Point3d(mText.Location.X, mText.Location.Y, mText.Location.Z);
            var text = new NSGeo.Geometry.TextEntity();
            text.Plane = new Plane(point, Vector3d.XAxis, Vector3d.YAxis);
            text.PlainText = mText.Text;
            text.TextHeight = mText.TextHeight;
            // The rotation is applied after the plane is set, so it turns about the insertion
            // point around world Z.
            text.Rotate(mText.Rotation, Vector3d.ZAxis, text.Plane.Origin);
            text = SaveUserString(mText, text) as NSGeo.Geometry.TextEntity;
            return text;
        }
        /// <summary>
        /// Builds the text from the DBText position, string and height, maps its alignment, then
        /// rotates about the position.
        /// </summary>
        public static NSGeo.Geometry.TextEntity TransToNSCommonObj(Autodesk.AutoCAD.DatabaseServices.DBText text)
        {

            Point3d point = TransCadPoint(text.Position);
            var text_ = new NSGeo.Geometry.TextEntity();
            text_.Plane = new Plane(point, Vector3d.XAxis, Vector3d.YAxis);
            text_.PlainText = text.TextString;
            text_.TextHeight = text.Height;
            // Alignment is set before the rotation, which only moves the plane.
            SetDBTextAlign(text, ref text_);
            text_.Rotate(text.Rotation, Vector3d.ZAxis, text_.Plane.Origin);
            text_ = SaveUserString(text, text_) as NSGeo.Geometry.TextEntity;
            return text_;
        }
        /// <summary>
        /// AttributeReference derives from DBText, so the same alignment mapping is reused for
        /// attribute values.
        /// </summary>
        public static NSGeo.Geometry.TextEntity TransToNSCommonObj(Autodesk.AutoCAD.DatabaseServices.AttributeReference text)
        {

            Point3d point = TransCadPoint(text.Position);
            var text_ = new NSGeo.Geometry.TextEntity();
            text_.Plane = new Plane(point, Vector3d.XAxis, Vector3d.YAxis);
            text_.PlainText = text.TextString;
            text_.TextHeight = text.Height;
            SetDBTextAlign(text, ref text_);
            text_.Rotate(text.Rotation, Vector3d.ZAxis, text_.Plane.Origin);
            text_ = SaveUserString(text, text_) as NSGeo.Geometry.TextEntity;
            return text_;
        }
        /// <summary>
        /// Maps AutoCAD's text modes onto NSGeo alignment. Align and Fit, which fit text between
        /// two points, are mapped to Left; Center and Mid become Middle. Modes not listed leave the
        /// output's current values.
        /// </summary>
        private static void SetDBTextAlign(Autodesk.AutoCAD.DatabaseServices.DBText text, ref NSGeo.Geometry.TextEntity outputText)
        {
            switch (text.HorizontalMode)
            {
                case Autodesk.AutoCAD.DatabaseServices.TextHorizontalMode.TextLeft:
                case Autodesk.AutoCAD.DatabaseServices.TextHorizontalMode.TextAlign:
                case Autodesk.AutoCAD.DatabaseServices.TextHorizontalMode.TextFit:
                    outputText.TextHorizontalAlignment = TextHorizontalAlignment.Left;
                    break;
                case Autodesk.AutoCAD.DatabaseServices.TextHorizontalMode.TextCenter:
                case Autodesk.AutoCAD.DatabaseServices.TextHorizontalMode.TextMid:
                    outputText.TextHorizontalAlignment = TextHorizontalAlignment.Middle;
                    break;
                case Autodesk.AutoCAD.DatabaseServices.TextHorizontalMode.TextRight:
                    outputText.TextHorizontalAlignment = TextHorizontalAlignment.Right;
                    break;
                default:
                    break;
            }
            switch (text.VerticalMode)
            {
                case Autodesk.AutoCAD.DatabaseServices.TextVerticalMode.TextBase:
                    outputText.TextVerticalAlignment = TextVerticalAlignment.Baseline;
                    break;
                case Autodesk.AutoCAD.DatabaseServices.TextVerticalMode.TextBottom:
                    outputText.TextVerticalAlignment = TextVerticalAlignment.Bottom;
                    break;
                case Autodesk.AutoCAD.DatabaseServices.TextVerticalMode.TextVerticalMid:
                    outputText.TextVerticalAlignment = TextVerticalAlignment.Middle;
                    break;
                case Autodesk.AutoCAD.DatabaseServices.TextVerticalMode.TextTop:
                    outputText.TextVerticalAlignment = TextVerticalAlignment.Top;
                    break;
                default:
                    break;
            }

        }
        /// <summary>
        /// Writes Layer, ColorIndex, LineType, LineWeight and EntityColor as strings on the
        /// geometry and returns the same instance, so callers can cast it back.
        /// </summary>
        private static NSGeo.Geometry.GeometryBase SaveUserString(Autodesk.AutoCAD.DatabaseServices.Entity cadEntity, NSGeo.Geometry.GeometryBase geometry)
        {
            geometry.SetUserString("Layer", cadEntity.Layer.ToString());
            geometry.SetUserString("ColorIndex", cadEntity.ColorIndex.ToString());
            geometry.SetUserString("LineType", cadEntity.Linetype.ToString());
            geometry.SetUserString("LineWeight", cadEntity.LineWeight.ToString());
            geometry.SetUserString("EntityColor", cadEntity.EntityColor.ToString());
            try
            {
                // The cast throws for any entity that is not a lightweight Polyline; the catch
                // leaves the PolylineConstantWidth key unset, and so does any other exception
                // here.
                geometry.SetUserString("PolylineConstantWidth", ((Polyline)cadEntity).ConstantWidth.ToString());
            }
            catch (Exception )
            {
            }
            return geometry;
        }
        #endregion

        /// <summary>
        /// Converts lines, circles, arcs and lightweight polylines; any other curve type, or null,
        /// returns null. Arc and Circle are separate classes, so the case order does not change the
        /// result.
        /// </summary>
        internal static NSGeo.Geometry.Curve CadCurveToNS(Curve cadObj)
        {

            NSGeo.Geometry.Curve curve = null;
            switch (cadObj)
            {
                case Line line:
                    curve = TransToNSCommonObj(line);
                    break;
                case Circle circle:
                    curve = TransToNSCommonObj(circle);
                    break;
                case Arc arc:
                    curve = TransToNSCommonObj(arc);
                    break;
                case Polyline polyline:
                    curve = TransToNSCommonObj(polyline);
                    break;
                default:
                    break;

            }
            return curve;
        }
    }
}
