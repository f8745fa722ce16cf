/*
 * Checks the conversion layer in both directions against a live drawing database. Entities and
 * building objects become messages through GetStringBuf or GetTZStringBuf, then geometry through
 * Proto_To_NSObj. Geometry becomes messages through NSObj_To_Proto, then entities through
 * AnalysisStringBuf.SetCadCommonObj. Every entity-to-message call passes Shift, a move of 10 along
 * X, so expected X values are the source values plus 10 while Y stays put. The tests add records
 * and entities to the one database of Host.Doc and never remove them, so block names differ per
 * case and model space is compared by counts taken before and after.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using DordaVel;
using DordaVel.TZ;
using NSCADSlot;
using NSSynchronize;
using Xunit;
using Geo = NSGeo.Geometry;

namespace Tests
{
    public class ConversionTests
    {
        private static readonly Geo.Transform Shift = Geo.Transform.Translation(new Geo.Vector3d(10, 0, 0));

        private static Database Db => Host.Doc.Database;

        /// <summary>
        /// Creates the named block table record first when the name is new, so entities can go
        /// straight into a block definition by name. It returns the entity so the call can wrap its
        /// construction.
        /// </summary>
        private static T Add<T>(T entity, string space = BlockTableRecord.ModelSpace) where T : Entity
        {
            var blocks = (BlockTable)Db.BlockTableId.GetObject(OpenMode.ForRead);
            if (!blocks.Has(space))
                blocks.Add(new BlockTableRecord { Name = space });
            ((BlockTableRecord)blocks[space].GetObject(OpenMode.ForWrite)).AppendEntity(entity);
            return entity;
        }

        /// <summary>
        /// Runs one entity to a message and back with Shift applied, so the result already carries
        /// the 10-unit move. Callers cast the result to the geometry class they expect, so a wrong
        /// class fails with a cast exception.
        /// </summary>
        private static Geo.GeometryBase Back(Entity entity) => Proto_To_NSObj.CadToNSGeo(GetStringBuf.GetCadObjBuf(entity, Shift));

        [Fact]
        public void EntitiesBecomeMovedGeometryWithTheirStyle()
        {
            Assert.NotNull(Host.Doc);
            // The point at X 1 comes back at 11. Its style returns as user strings: layer "0", the
            // colour index as text, and the line weight by its enum member name.
            var point = (Geo.Point)Back(new DBPoint(new Point3d(1, 2, 0)) { ColorIndex = 3, LineWeight = LineWeight.LineWeight030 });
            Assert.Equal((11.0, "0", "3", "LineWeight030"), (point.Location.X, point.GetUserString("Layer"), point.GetUserString("ColorIndex"), point.GetUserString("LineWeight")));
            Assert.Equal(14, ((Geo.LineCurve)Back(new Line(new Point3d(0, 0, 0), new Point3d(4, 0, 0)))).Line.To.X);

            // TryGetCircle succeeds only for a full-turn arc curve, so this proves the circle
            // stayed a circle. Centre X 1 becomes 11 and radius 2 is kept.
            var circle = new Geo.Circle();
            Assert.True(((Geo.Curve)Back(new Circle(new Point3d(1, 1, 0), Vector3d.ZAxis, 2))).TryGetCircle(ref circle, 0.001));
            Assert.Equal((11.0, 2.0), (circle.Center.X, circle.Radius));
            // The quarter arc from 0 to π/2 about the origin ends at (0, 1), so after the shift it
            // ends at (10, 1). Rounding to nine places absorbs the tiny cosine of π/2.
            var arc = new Geo.Arc();
            ((Geo.Curve)Back(new Arc(new Point3d(0, 0, 0), 1, 0, Math.PI / 2))).TryGetArc(ref arc, 0.001);
            Assert.Equal((10.0, 1.0), (Math.Round(arc.EndPoint.X, 9), Math.Round(arc.EndPoint.Y, 9)));

            // Bulge 1 on the first vertex makes the span from (0,0) to (2,0) a counter-clockwise
            // half circle, which passes below the chord: its centre is (1,0) and its midpoint
            // (1,−1), shifted to centre X 11. Three vertices of an open polyline give two spans.
            var polyline = new Polyline { ConstantWidth = 0.5 };
            polyline.AddVertexAt(0, new Point2d(0, 0), 1, 0, 0);
            polyline.AddVertexAt(1, new Point2d(2, 0), 0, 0, 0);
            polyline.AddVertexAt(2, new Point2d(2, 5), 0, 0, 0);
            var poly = (Geo.PolyCurve)Back(polyline);
            Assert.Equal((2, "0.5"), (poly.SpanCount, poly.GetUserString("PolylineConstantWidth")));
            poly.SegmentCurve(0).TryGetArc(ref arc, 0.001);
            Assert.Equal((11.0, 0.0, -1.0), (Math.Round(arc.Center.X, 9), Math.Round(arc.Center.Y, 9), Math.Round(arc.MidPoint.Y, 9)));

            var old = Add(new Polyline2d { Closed = true });
            old.AppendVertex(new Vertex2d(new Point3d(0, 0, 0), 0, 0, 0, 0));
            old.AppendVertex(new Vertex2d(new Point3d(3, 0, 0), 0, 0, 0, 0));
            old.AppendVertex(new Vertex2d(new Point3d(3, 3, 0), 0, 0, 0, 0));
            // Closed with three vertices, the polyline has three spans, the last running from
            // (3,3) back to (0,0). Its end point is therefore the start, shifted to X 10.
            var closed = (Geo.PolyCurve)Back(old);
            Assert.Equal((3, 10.0), (closed.SpanCount, closed.PointAtEnd.X));

            // The MText rotation of π/2 must survive as the angle of the text plane's X axis,
            // which TextRotationRadians reads.
            var mtext = (Geo.TextEntity)Back(new MText { Contents = "多行", Location = new Point3d(1, 1, 0), TextHeight = 3, Rotation = Math.PI / 2 });
            Assert.Equal(("多行", 11.0, Math.Round(Math.PI / 2, 9)), (mtext.PlainText, mtext.Plane.Origin.X, Math.Round(mtext.TextRotationRadians, 9)));
            var text = (Geo.TextEntity)Back(new DBText { TextString = "单行", Position = new Point3d(0, 0, 0), Height = 2, HorizontalMode = TextHorizontalMode.TextRight, VerticalMode = TextVerticalMode.TextTop });
            Assert.Equal((NSGeo.DocObjects.TextHorizontalAlignment.Right, NSGeo.DocObjects.TextVerticalAlignment.Top), (text.TextHorizontalAlignment, text.TextVerticalAlignment));

            // A custom entity of class TDbText holding one DBText piece at X 5 is expected to come
            // back as that text, at X 15.
            var tzText = new CustomEntity("TDbText");
            tzText.Pieces.Add(new DBText { TextString = "天正", Position = new Point3d(5, 0, 0) });
            Assert.Equal(15, ((Geo.TextEntity)Back(tzText)).Plane.Origin.X);

            var box = Proto_To_NSObj.GetSelectionBox(GetStringBuf.TransSelectBoxToGeoMessage(new Point3d(0, 0, 0), new Point3d(5, 5, 0), new Point3d(1, 1, 0)));
            Assert.Equal(5, box.GetSelectionBox()[1].Y);
        }

        /// <summary>
        /// Three loops are built: a square closed by repeating its first point, a full circle of
        /// radius 1 at (5,5), and a clockwise quarter arc at (20,0). Each loop comes back as one
        /// curve.
        /// </summary>
        [Fact]
        public void HatchLoopsBecomeHatchEdgesAndBreps()
        {
            var hatch = new Hatch { PatternAngle = 0.2 };
            hatch.SetHatchPattern(HatchPatternType.PreDefined, "ANSI31");
            var outer = new HatchLoop(HatchLoopTypes.Polyline);
            foreach (var (x, y) in new[] { (0, 0), (10, 0), (10, 10), (0, 10), (0, 0) })
                outer.Polyline.Add(new BulgeVertex(new Point2d(x, y), 0));
            hatch.AppendLoop(outer);
            var inner = new HatchLoop(HatchLoopTypes.Default);
            inner.Curves.Add(new CircularArc2d(new Point2d(5, 5), 1));
            hatch.AppendLoop(inner);
            // The clockwise arc runs from angle 0 down to −π/2, so its midpoint sits at −π/4:
            // (20+√0.5, −√0.5), or (30+√0.5, −√0.5) after the shift. The converted arc must
            // reproduce that point.
            var clockwise = new HatchLoop(HatchLoopTypes.Default);
            clockwise.Curves.Add(new CircularArc2d(new Point2d(20, 0), 1, 0, Math.PI / 2, new Vector2d(1, 0), true));
            hatch.AppendLoop(clockwise);

            var message = GetStringBuf.GetCadObjBuf(hatch, Shift);
            var back = Proto_To_NSObj.GetCadHatch(message);
            Assert.Equal((11, "ANSI31", 3), (message.GeoType, back.HatchType, back.GetHatchLoopCurves().Count));
            Assert.True(back.GetHatchLoopCurves()[1].IsCircle());
            var arc = new Geo.Arc();
            back.GetHatchLoopCurves()[2].TryGetArc(ref arc, 0.001);
            Assert.Equal((Math.Round(30 + Math.Sqrt(0.5), 9), Math.Round(-Math.Sqrt(0.5), 9)), (Math.Round(arc.MidPoint.X, 9), Math.Round(arc.MidPoint.Y, 9)));
            // Only the square and the circle close, so one face is expected, with the circle as
            // its single hole.
            Assert.Single(back.Breps);
            Assert.Single(back.Breps[0].InnerLoops);
        }

        /// <summary>
        /// Defines a block with a point at (1,0), a line to (2,0), and a reference at (0,3) to the
        /// block name_C, which holds a line from the origin to (0,1). It then places the block at
        /// (100,0) in model space with the given scale and one attribute at (100,5).
        /// </summary>
        private static BlockReference PlacedBlock(string name, Scale3d scale)
        {
            var nested = new BlockTableRecord { Name = name + "_C" };
            ((BlockTable)Db.BlockTableId.GetObject(OpenMode.ForRead)).Add(nested);
            Add(new Line(new Point3d(0, 0, 0), new Point3d(0, 1, 0)), name + "_C");
            Add(new DBPoint(new Point3d(1, 0, 0)), name);
            Add(new Line(new Point3d(0, 0, 0), new Point3d(2, 0, 0)), name);
            Add(new BlockReference(new Point3d(0, 3, 0), ((BlockTable)Db.BlockTableId.GetObject(OpenMode.ForRead))[name + "_C"]), name);
            var reference = Add(new BlockReference(new Point3d(100, 0, 0), ((BlockTable)Db.BlockTableId.GetObject(OpenMode.ForRead))[name]) { ScaleFactors = scale });
            reference.AttributeCollection.AppendAttribute(new AttributeReference { TextString = "编号1", Position = new Point3d(100, 5, 0), Height = 1 });
            return reference;
        }

        [Theory]
        [InlineData("UNIFORM", 2, 2)]
        [InlineData("STRETCHED", 2, 1)]
        public void BlockKeepsAttributesNestedBlocksAndPointsInPlace(string name, double scaleX, double scaleY)
        {
            var reference = PlacedBlock(name, new Scale3d(scaleX, scaleY, 1));
            // Model space count taken before the conversion; the final assertion requires the
            // conversion to add nothing there.
            int inModelSpace = ((BlockTableRecord)((BlockTable)Db.BlockTableId.GetObject(OpenMode.ForRead))[BlockTableRecord.ModelSpace].GetObject(OpenMode.ForRead)).Cast<ObjectId>().Count();

            var block = Proto_To_NSObj.GetCadBlockRef(GetStringBuf.GetCadObjBuf(reference, Shift));
            // Insertion X 100 plus the shift gives 110. The attribute position is already in
            // drawing coordinates, so it is only shifted, not scaled.
            Assert.Equal((name, 110.0), (block.GetBlockName(), block.GetBlockPosition().X));
            Assert.Equal(("编号1", 110.0), (block.GetInnerText()[0].PlainText, block.GetInnerText()[0].Plane.Origin.X));
            // Local points scale before placement: the point at local X 1 lands at 110 + scaleX,
            // and the line end at local X 2 at 110 + 2·scaleX. Both cases give 112 and 114.
            Assert.Equal(100 + 10 + scaleX, block.GetInnerPoints().Single().Location.X, 9);
            Assert.Equal(100 + 10 + 2 * scaleX, ((Geo.LineCurve)block.GetInnerCurves().Single()).Line.To.X, 9);
            // The nested line takes its parent's scale twice: the insertion Y of 3 and its own end
            // Y of 1 both scale by scaleY. That gives 8 for UNIFORM and 4 for STRETCHED.
            Assert.Equal(3 * scaleY + scaleY, ((Geo.LineCurve)block.GetNestedBlocks().Single().GetInnerCurves().Single()).Line.To.Y, 9);
            Assert.Equal(inModelSpace, ((BlockTableRecord)((BlockTable)Db.BlockTableId.GetObject(OpenMode.ForRead))[BlockTableRecord.ModelSpace].GetObject(OpenMode.ForRead)).Cast<ObjectId>().Count());
        }

        /// <summary>
        /// The entity is added to model space so it has the ObjectId that GetTZObjBuf takes;
        /// palette entries keep the given order.
        /// </summary>
        private static CustomEntity Building(string className, params (string, object)[] values)
        {
            var entity = new CustomEntity(className);
            foreach (var (key, value) in values)
                entity.PaletteValues.Add(new KeyValuePair<string, object>(key, value));
            return Add(entity);
        }

        [Fact]
        public void BuildingObjectsBecomeMessagesFromTheirPaletteValues()
        {
            // Values arrive as strings or doubles: "12.5" must parse to 12.5, and the unparseable
            // "x" must give 0.
            var wall = Building("TDbWall", ("墙体体积", "12.5"), ("洞的体积", "x"), ("墙高", 3000.0), ("总宽", 240.5), ("墙体材料", "砖"), ("左侧宽", 120.0), ("右侧宽", 120.5));
            wall.StartPoint = new Point3d(0, 0, 0);
            wall.EndPoint = new Point3d(0, 5000, 0);
            var wallBack = (NSTZWall)Proto_To_NSObj.TZCadToNSGeo(GetTZStringBuf.GetTZObjBuf(wall.ObjectId, Shift));
            Assert.Equal((12.5, 0.0, 3000.0, 240.0, "砖", 120.5), (wallBack.GetVolume(), wallBack.GetHoleVol(), wallBack.GetHeight(), wallBack.GetThickness(), wallBack.GetWallMaterial(), wallBack.RightWidth));
            // The wall runs from (0,0) to (0,5000), so after the shift its line ends at X 10.
            Assert.Equal(10, ((Geo.LineCurve)wallBack.GetCurve()).Line.To.X);

            // No material entry is given, yet this class is expected to report GeoType 101 and its
            // own material text.
            var curtain = Building("TDbCurtainWall", ("墙高", 2800.0), ("左侧宽", 50.0), ("右侧宽", 50.0));
            var curtainMessage = GetTZStringBuf.GetTZObjBuf(curtain.ObjectId, Shift);
            Assert.Equal((101, "玻璃幕"), (curtainMessage.GeoType, ((NSTZWall)Proto_To_NSObj.TZCadToNSGeo(curtainMessage)).GetWallMaterial()));

            // The closed 4 by 3 outline piece should give one room face, and the 行高 entry should
            // be absent from GetOPMProperties.
            var room = Building("TDbSpace", ("房间名称", "卧室"), ("行高", "skipped"));
            var outline = new Polyline { Closed = true };
            foreach (var (x, y) in new[] { (0, 0), (4, 0), (4, 3), (0, 3) })
                outline.AddVertexAt(outline.NumberOfVertices, new Point2d(x, y), 0, 0, 0);
            room.Pieces.Add(outline);
            var roomBack = (NSTZRoom)Proto_To_NSObj.TZCadToNSGeo(GetTZStringBuf.GetTZObjBuf(room.ObjectId, Shift));
            Assert.Equal(("卧室", 1), (roomBack.RoomName(), roomBack.GetRoomBreps().Length));
            Assert.False(GetTZStringBuf.GetOPMProperties(room.ObjectId).ContainsKey("行高"));

            // The 类别 value decides the class: the door entry yields NSTZDoor and the window entry
            // NSTZWindow. The height 2100.0 returns as the text "2100", and the door line ends at
            // the extents' maximum X of 900 plus 10.
            var door = Building("TDbOpening", ("类别", "普通门"), ("高度", 2100.0));
            door.Extents = new Extents3d(new Point3d(0, 0, 0), new Point3d(900, 100, 0));
            var doorBack = Assert.IsType<NSTZDoor>(Proto_To_NSObj.TZCadToNSGeo(GetTZStringBuf.GetTZObjBuf(door.ObjectId, Shift)));
            Assert.Equal(("普通门", "2100", 910.0), (doorBack.DoorType, doorBack.GetUserString("高度"), ((Geo.LineCurve)doorBack.DoorCurve).Line.To.X));
            var window = Building("TDbOpening", ("类别", "普通窗"));
            window.Extents = new Extents3d(new Point3d(0, 0, 0), new Point3d(1500, 100, 0));
            Assert.Equal("普通窗", Assert.IsType<NSTZWindow>(Proto_To_NSObj.TZCadToNSGeo(GetTZStringBuf.GetTZObjBuf(window.ObjectId, Shift))).WindowType);
            // A plain point is no building object, so its message is null.
            Assert.Null(GetTZStringBuf.GetTZObjBuf(Add(new DBPoint(new Point3d(0, 0, 0))).ObjectId, Shift));
        }

        /// <summary>
        /// Overwrites the style user strings and writes the geometry back into GeoBuf, so the style
        /// reaches SetCadCommonObj along with the shape.
        /// </summary>
        private static NSGeoMessage Styled(NSGeoMessage message, string layer)
        {
            var geometry = Proto_To_NSObj.CadToNSGeo(message);
            geometry.SetUserString("Layer", layer);
            geometry.SetUserString("ColorIndex", "5");
            geometry.SetUserString("LineType", "DASHED");
            geometry.SetUserString("LineWeight", "LineWeight050");
            geometry.SetUserString("PolylineConstantWidth", "0.25");
            message.GeoBuf = geometry.ToJSON(new NSGeo.FileIO.SerializationOptions());
            return message;
        }

        [Fact]
        public void MessagesBecomeEntitiesWithLayerColourLineTypeWeightAndWidth()
        {
            // A new layer name must be created in the layer table. The text LineWeight050 must map
            // to its enum member, and the 3-4-5 line ends at Y 4.
            var line = (Line)AnalysisStringBuf.SetCadCommonObj(Styled(NSObj_To_Proto.NSCurve2Proto(new Geo.LineCurve(new Geo.Point3d(0, 0, 0), new Geo.Point3d(3, 4, 0))), "新图层"));
            Assert.Equal(("新图层", 5, "DASHED", LineWeight.LineWeight050, 4.0), (line.Layer, line.ColorIndex, line.Linetype, line.LineWeight, line.EndPoint.Y));
            Assert.True(((LayerTable)Db.LayerTableId.GetObject(OpenMode.ForRead)).Has("新图层"));

            Assert.Equal(2, ((DBPoint)AnalysisStringBuf.SetCadCommonObj(NSObj_To_Proto.NSPoint2Proto(new Geo.Point(new Geo.Point3d(2, 0, 0))))).Position.X);
            Assert.Equal(2, ((Circle)AnalysisStringBuf.SetCadCommonObj(NSObj_To_Proto.NSCurve2Proto(new Geo.ArcCurve(new Geo.Circle(new Geo.Point3d(0, 0, 0), 2))))).Radius);
            // A start of 0.5 with a sweep of 1 gives a drawing arc from 0.5 to 1.5.
            var arc = (Arc)AnalysisStringBuf.SetCadCommonObj(NSObj_To_Proto.NSCurve2Proto(new Geo.ArcCurve(new Geo.Arc(new Geo.Point3d(0, 0, 0), 1, 1) { StartAngle = 0.5 })));
            Assert.Equal((0.5, 1.5), (arc.StartAngle, arc.EndAngle));
            // The plane normal is (0,0,1)×(0,1,0) = (−1,0,0), and the plane's X axis (0,0,1) is
            // not the axis the drawing derives from that normal. Angles would not agree, so end
            // points are compared by distance instead.
            var tilted = new Geo.Arc(new Geo.Point3d(1, 2, 3), 2, 1) { Plane = new Geo.Plane(new Geo.Point3d(1, 2, 3), new Geo.Vector3d(0, 0, 1), new Geo.Vector3d(0, 1, 0)), StartAngle = 0.5 };
            var tiltedArc = (Arc)AnalysisStringBuf.SetCadCommonObj(NSObj_To_Proto.NSCurve2Proto(new Geo.ArcCurve(tilted)));
            Assert.Equal((0.0, 0.0), (Math.Round(tiltedArc.StartPoint.DistanceTo(AnalysisStringBuf.TransNSPoint3d(tilted.StartPoint)), 9), Math.Round(tiltedArc.EndPoint.DistanceTo(AnalysisStringBuf.TransNSPoint3d(tilted.EndPoint)), 9)));

            var straight = (Polyline)AnalysisStringBuf.SetCadCommonObj(Styled(NSObj_To_Proto.NSCurve2Proto(new Geo.PolylineCurve(new[] { new Geo.Point3d(0, 0, 0), new Geo.Point3d(1, 0, 0), new Geo.Point3d(1, 1, 0) })), "0"));
            Assert.Equal((3, 0.25), (straight.NumberOfVertices, straight.ConstantWidth));
            // The arc leaves (0,0) along +Y and ends at (2,0): its radius is 4/(2·2) = 1, its
            // centre (1,0), its normal −Z and its sweep π. It is a half circle over (1,1),
            // clockwise seen from +Z, so the bulges are 0 on the line and −1 on the arc.
            var curved = new Geo.PolyCurve();
            curved.AppendSegment(new Geo.LineCurve(new Geo.Point3d(-2, 0, 0), new Geo.Point3d(0, 0, 0)));
            curved.AppendSegment(new Geo.ArcCurve(new Geo.Arc(new Geo.Point3d(0, 0, 0), new Geo.Vector3d(0, 1, 0), new Geo.Point3d(2, 0, 0))));
            var bulged = (Polyline)AnalysisStringBuf.SetCadCommonObj(NSObj_To_Proto.NSCurve2Proto(curved));
            Assert.Equal((3, 0.0, -1.0), (bulged.NumberOfVertices, bulged.GetBulgeAt(0), Math.Round(bulged.GetBulgeAt(1), 9)));

            var text = new Geo.TextEntity { Plane = new Geo.Plane(new Geo.Point3d(1, 2, 0), Geo.Vector3d.XAxis, Geo.Vector3d.YAxis), PlainText = "字", TextHeight = 2 };
            // An attachment at the top-right corner must map to the right and top modes of DBText.
            text.SetUserString("Attachment", ((int)CadTextAttachmentType.右上角).ToString());
            var dbText = (DBText)AnalysisStringBuf.SetCadCommonObj(NSObj_To_Proto.NSText2Proto(text));
            Assert.Equal(("字", TextHorizontalMode.TextRight, TextVerticalMode.TextTop), (dbText.TextString, dbText.HorizontalMode, dbText.VerticalMode));
            text.SetUserString("Attatchment", ((int)CadTextAttachmentType.下中心).ToString());
            var mtextMessage = NSObj_To_Proto.NSText2Proto(text);
            // GeoType 6 makes the same text message come back as MText, with a bottom-middle
            // attachment and height 2 kept.
            mtextMessage.GeoType = 6;
            var mtext = (MText)AnalysisStringBuf.SetCadCommonObj(mtextMessage);
            Assert.Equal((AttachmentPoint.BottomMid, 2.0), (mtext.Attachment, mtext.TextHeight));

            var hatch = new NSCadHatch { HatchType = "SOLID", Scale = 3 };
            hatch.SetHatchLoopCurve(new List<Geo.Curve> { new Geo.ArcCurve(new Geo.Circle(new Geo.Point3d(0, 0, 0), 1)) });
            var cadHatch = (Hatch)AnalysisStringBuf.SetCadCommonObj(NSObj_To_Proto.NSCadHatch2Proto(hatch));
            Assert.Equal(("SOLID", 3.0, 1), (cadHatch.PatternName, cadHatch.PatternScale, cadHatch.NumberOfLoops));
            // An arc of radius 1 about the origin, starting at 0.5 with a sweep of 1, gives an
            // edge from (cos 0.5, sin 0.5) to (cos 1.5, sin 1.5).
            hatch.SetHatchLoopCurve(new List<Geo.Curve> { new Geo.ArcCurve(new Geo.Arc(new Geo.Point3d(0, 0, 0), 1, 1) { StartAngle = 0.5 }) });
            var edge = (CircularArc2d)((Hatch)AnalysisStringBuf.SetCadCommonObj(NSObj_To_Proto.NSCadHatch2Proto(hatch))).GetLoopAt(0).Curves[0];
            Assert.Equal((Math.Round(Math.Cos(0.5), 9), Math.Round(Math.Sin(1.5), 9)), (Math.Round(edge.StartPoint.X, 9), Math.Round(edge.EndPoint.Y, 9)));
            Assert.Null(AnalysisStringBuf.SetCadCommonObj(new NSGeoMessage { GeoType = 1000, GeoBuf = "{}" }));
        }

        [Fact]
        public void BlockMessagesDefineNewBlocksAndReuseExistingNames()
        {
            // The first message for a new name defines the block with both entities and returns a
            // reference at (5,5).
            var block = new NSCadBlockRef("门块");
            block.SetBlockLocation(new Geo.Point3d(5, 5, 0));
            block.AddToBlock(new Geo.LineCurve(new Geo.Point3d(0, 0, 0), new Geo.Point3d(1, 0, 0)));
            block.AddToBlock(new Geo.Point(new Geo.Point3d(0, 1, 0)));
            var reference = (BlockReference)AnalysisStringBuf.SetCadCommonObj(NSObj_To_Proto.NSBlock2Proto(block));
            Assert.Equal(("门块", 5.0), (reference.Name, reference.Position.X));
            var definition = (BlockTableRecord)reference.BlockTableRecord.GetObject(OpenMode.ForRead);
            Assert.Equal(2, definition.Cast<ObjectId>().Count());

            var space = (BlockTableRecord)((BlockTable)Db.BlockTableId.GetObject(OpenMode.ForRead))[BlockTableRecord.ModelSpace].GetObject(OpenMode.ForRead);
            // A second message for the same name returns null, yet it appends exactly one
            // reference to model space, at (9,9), using the first definition.
            int before = space.Cast<ObjectId>().Count();
            block.SetBlockLocation(new Geo.Point3d(9, 9, 0));
            Assert.Null(AnalysisStringBuf.SetCadCommonObj(NSObj_To_Proto.NSBlock2Proto(block)));
            var placed = (BlockReference)space.Cast<ObjectId>().Skip(before).Single().GetObject(OpenMode.ForRead);
            Assert.Equal((reference.BlockTableRecord, 9.0), (placed.BlockTableRecord, placed.Position.X));

            var outer = new NSCadBlockRef("外框");
            outer.AddNestedBlock(block);
            // Model space keeps its count after the outer conversion. The outer definition's only
            // entity references the existing 门块 record.
            before = space.Cast<ObjectId>().Count();
            var outerDefinition = (BlockTableRecord)((BlockReference)AnalysisStringBuf.SetCadCommonObj(NSObj_To_Proto.NSBlock2Proto(outer))).BlockTableRecord.GetObject(OpenMode.ForRead);
            Assert.Equal((before, reference.BlockTableRecord), (space.Cast<ObjectId>().Count(), ((BlockReference)outerDefinition.Cast<ObjectId>().Single().GetObject(OpenMode.ForRead)).BlockTableRecord));

            // A name containing | gives null.
            Assert.Null(AnalysisStringBuf.SetCadCommonObj(NSObj_To_Proto.NSBlock2Proto(new NSCadBlockRef("a|b"))));
        }
    }
}
