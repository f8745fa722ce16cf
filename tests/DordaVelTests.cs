/*
 * Converts drawing geometry, block references, hatches, selection boxes and building objects into
 * messages with NSObj_To_Proto, reads them back with Proto_To_NSObj, and checks the values that
 * come through. Blocks are also copied with BinaryFormatter. Hatches are checked for the faces
 * their loop curves form, and Revit type parameters are checked for lookup by parameter equality.
 * The P and Square helpers build the flat shapes at z = 0 that several tests share.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using DordaVel;
using DordaVel.Revit;
using DordaVel.TZ;
using NSGeo.Geometry;
using Xunit;

namespace Tests
{
    public class DordaVelTests
    {
        /// <summary>
        /// Every shape in these tests lies on the XY plane, so only x and y are taken.
        /// </summary>
        private static Point3d P(double x, double y) => new Point3d(x, y, 0);

        /// <summary>
        /// The top and left edges start from the lower or left corner, so the four lines are not in
        /// head-to-tail order; the hatch tests still expect them to close into one loop.
        /// </summary>
        private static List<Curve> Square(double min, double max) => new List<Curve>
        {
            new LineCurve(P(min, min), P(max, min)), new LineCurve(P(max, min), P(max, max)),
            new LineCurve(P(min, max), P(max, max)), new LineCurve(P(min, min), P(min, max)),
        };

        [Fact]
        public void GeometryGoesToMessagesAndBack()
        {
            var point = new Point(new Point3d(1, 2, 3));
            point.SetUserString("Layer", "A");
            var message = NSObj_To_Proto.NSPoint2Proto(point);
            var pointBack = (Point)Proto_To_NSObj.CadToNSGeo(message);
            // A point travels as GeoType 0, and both its location and its "Layer" user string
            // survive the round trip.
            Assert.Equal((0, 2.0, "A"), (message.GeoType, pointBack.Location.Y, pointBack.GetUserString("Layer")));

            var line = (LineCurve)Proto_To_NSObj.CadToNSGeo(NSObj_To_Proto.NSCurve2Proto(new LineCurve(P(0, 0), P(4, 0))));
            Assert.Equal(4, line.Line.To.X);

            // A full-circle ArcCurve is sent as GeoType 2, and the curve it reads back as must
            // still test as a circle of radius 2 within 0.001.
            var circleMessage = NSObj_To_Proto.NSCurve2Proto(new ArcCurve(new Circle(P(1, 1), 2)));
            var circle = new Circle();
            Assert.True(((Curve)Proto_To_NSObj.CadToNSGeo(circleMessage)).TryGetCircle(ref circle, 0.001));
            Assert.Equal((2, 2.0), (circleMessage.GeoType, circle.Radius));

            // The test expects this arc of sweep π/2 with StartAngle π/2 to end at angle π, so
            // with radius 1 its end point is (cos π, sin π) = (-1, 0), checked below to 9
            // decimals.
            var arcMessage = NSObj_To_Proto.NSCurve2Proto(new ArcCurve(new Arc(P(0, 0), 1, Math.PI / 2) { StartAngle = Math.PI / 2 }));
            var arc = new Arc();
            ((Curve)Proto_To_NSObj.CadToNSGeo(arcMessage)).TryGetArc(ref arc, 0.001);
            // Arcs travel as GeoType 3, apart from full circles.
            Assert.Equal(3, arcMessage.GeoType);
            Assert.Equal(-1, arc.EndPoint.X, 9);

            var poly = new PolyCurve();
            poly.AppendSegment(new LineCurve(P(0, 0), P(2, 0)));
            // An arc that leaves (2,0) along +X and ends at (2,2) is a half circle centred at
            // (2,1) with radius 1, so its midpoint is (3,1).
            poly.AppendSegment(new ArcCurve(new Arc(P(2, 0), new Vector3d(1, 0, 0), P(2, 2))));
            var polyMessage = NSObj_To_Proto.NSCurve2Proto(poly);
            var polyBack = (PolyCurve)Proto_To_NSObj.CadToNSGeo(polyMessage);
            // Polycurves travel as GeoType 4 and keep the line and the arc as two separate spans.
            Assert.Equal((4, 2), (polyMessage.GeoType, polyBack.SpanCount));
            // If the second span does not read back as an arc, the expected 3 is compared with 0
            // and the assertion fails.
            Assert.Equal(3, polyBack.SegmentCurve(1).TryGetArc(ref arc, 0.001) ? arc.MidPoint.X : 0, 9);

            var text = new TextEntity { Plane = new Plane(P(5, 5), Vector3d.XAxis, Vector3d.YAxis), PlainText = "文字", TextHeight = 2.5 };
            // The quarter turn about the text's own origin must survive as TextRotationRadians of
            // π/2 after the round trip.
            text.Rotate(Math.PI / 2, Vector3d.ZAxis, P(5, 5));
            var textMessage = NSObj_To_Proto.NSText2Proto(text);
            var textBack = (TextEntity)Proto_To_NSObj.CadToNSGeo(textMessage);
            Assert.Equal((5, "文字", 2.5), (textMessage.GeoType, textBack.PlainText, textBack.TextHeight));
            Assert.Equal(Math.PI / 2, textBack.TextRotationRadians, 9);
            // The generic reader gives null for a block message; blocks are read with
            // GetCadBlockRef, as the next test does.
            Assert.Null(Proto_To_NSObj.CadToNSGeo(NSObj_To_Proto.NSBlock2Proto(new NSCadBlockRef("b"))));
        }

        /// <summary>
        /// Builds an outer block at (7,8) with rotation 0.5 and layer "B", holding a line with its
        /// own layer, a point, a text, a hatch over the unit square and a nested block "inner" with
        /// a diagonal line. The next test calls it twice, so each conversion gets fresh objects.
        /// </summary>
        private static NSCadBlockRef Block()
        {
            var hatch = new NSCadHatch { HatchType = "ANSI31" };
            hatch.SetHatchLoopCurve(Square(0, 1));
            var inner = new NSCadBlockRef("inner");
            inner.AddToBlock(new LineCurve(P(0, 0), P(1, 1)));
            var block = new NSCadBlockRef("outer") { Rotation = 0.5 };
            block.SetBlockLocation(new Point3d(7, 8, 0));
            var line = new LineCurve(P(0, 0), P(3, 0));
            line.SetUserString("Layer", "A-WIND");
            block.AddToBlock(line);
            block.AddToBlock(new Point(P(1, 1)));
            block.AddToBlock(new TextEntity { PlainText = "t" });
            block.AddToBlock(hatch);
            block.AddNestedBlock(inner);
            block.SetUserString("Layer", "B");
            return block;
        }

        [Fact]
        public void BlocksComeBackWithConcreteCurvesThroughJsonAndBinary()
        {
            var message = NSObj_To_Proto.NSBlock2Proto(Block());
            // Block references travel as GeoType 10.
            Assert.Equal(10, message.GeoType);
            // The casts to LineCurve throw unless inner curves, nested ones included, come back as
            // concrete line curves rather than a general curve type.
            var back = Proto_To_NSObj.GetCadBlockRef(message);
            Assert.Equal(("outer", 8.0, 0.5, "B"), (back.GetBlockName(), back.GetBlockPosition().Y, back.Rotation, back.GetUserString("Layer")));
            Assert.Equal(3, ((LineCurve)back.GetInnerCurves()[0]).Line.To.X);
            Assert.Equal(1, ((LineCurve)back.GetNestedBlocks()[0].GetInnerCurves()[0]).Line.To.Y);
            Assert.Equal(("t", 1.0), (back.GetInnerText()[0].PlainText, back.GetInnerPoints()[0].Location.X));
            // The hatch's unit-square loop must still yield exactly one face after the round trip.
            Assert.Single(back.GetInnerHatches()[0].Breps);

            var formatter = new BinaryFormatter();
            var stream = new MemoryStream();
            // Serialize leaves the stream at its end, so the position is reset before Deserialize
            // reads the copy.
            formatter.Serialize(stream, Block());
            stream.Position = 0;
            var copy = (NSCadBlockRef)formatter.Deserialize(stream);
            Assert.Equal(("outer", 3.0, "inner"), (copy.GetBlockName(), ((LineCurve)copy.GetInnerCurves()[0]).Line.To.X, copy.GetNestedBlocks()[0].GetBlockName()));
            // The copy keeps the block's rotation and the user strings of its inner curves, not
            // just names and geometry.
            Assert.Equal((0.5, "A-WIND"), (copy.Rotation, copy.GetInnerCurves()[0].GetUserString("Layer")));
        }

        [Fact]
        public void HatchLoopsGiveABrepWithAHoleAndReadBack()
        {
            var hatch = new NSCadHatch { HatchType = "SOLID", Scale = 2, Angle = 0.1 };
            // The edges are an outer square from 0 to 10, a smaller square from 3 to 5 inside it,
            // and a separate circle at (20,20).
            var edges = Square(0, 10).Concat(Square(3, 5)).ToList();
            edges.Add(new ArcCurve(new Circle(P(20, 20), 1)));
            hatch.SetHatchLoopCurve(edges);
            Assert.Equal(2, hatch.Breps.Length);
            // The squares give one face with one hole and the circle gives a face with none, in
            // that order.
            Assert.Equal(new[] { 1, 0 }, hatch.Breps.Select(b => b.InnerLoops.Count));

            // Moving the hatch must move its loop curves as well: the outer bottom edge, ending at
            // x 10, must end at x 110 after the read back.
            hatch.Transform(Transform.Translation(new Vector3d(100, 0, 0)));
            var back = Proto_To_NSObj.GetCadHatch(NSObj_To_Proto.NSCadHatch2Proto(hatch));
            // The 9 loop curves are 4 for each square plus the circle.
            Assert.Equal(("SOLID", 2.0, 9), (back.HatchType, back.Scale, back.GetHatchLoopCurves().Count));
            Assert.Equal(110, ((LineCurve)back.GetHatchLoopCurves()[0]).Line.To.X);
            // The hole of the first face is bounded by the 4 edges of the inner square.
            Assert.Equal(4, back.Breps[0].InnerLoops[0].Count);
            // Feeding the read-back loops in again rebuilds the two faces and replaces the loop
            // curves instead of appending, so the count stays at 9.
            back.SetHatchLoopCurve(back.GetHatchLoopCurves());
            Assert.Equal((9, 2), (back.GetHatchLoopCurves().Count, back.Breps.Length));

            // One open line cannot close a loop, so Breps becomes null rather than an empty array.
            hatch.SetHatchLoopCurve(new List<Curve> { new LineCurve(P(0, 0), P(1, 0)) });
            Assert.Null(hatch.Breps);
        }

        [Fact]
        public void SelectionBoxAndBuildingObjectsReadBack()
        {
            var box = new NSCadSelectionBox();
            box.SetSelectionBox(P(0, 0), P(5, 6), P(1, 1));
            // The message is built by hand as GeoType 1000 with the box's JSON; index 1 of the
            // read-back box is the second point given, (5,6).
            var boxBack = Proto_To_NSObj.GetSelectionBox(new NSSynchronize.NSGeoMessage { GeoType = 1000, GeoBuf = Newtonsoft.Json.JsonConvert.SerializeObject(box) });
            Assert.Equal(6, boxBack.GetSelectionBox()[1].Y);

            var wall = new NSTZWall { LeftWidth = 120 };
            wall.SetCurve(new LineCurve(P(0, 0), P(0, 3000)));
            wall.SetHeight(2800);
            // TZCadToNSGeo picks the object type from the header tag, cast to byte to match
            // GeoType.
            var wallBack = (NSTZWall)Proto_To_NSObj.TZCadToNSGeo(new NSSynchronize.NSGeoMessage { GeoType = (byte)HeaderTag.HEADER_TZWALL, GeoBuf = Newtonsoft.Json.JsonConvert.SerializeObject(wall) });
            Assert.Equal((2800.0, 120.0, 3000.0), (wallBack.GetHeight(), wallBack.LeftWidth, ((LineCurve)wallBack.GetCurve()).Line.To.Y));

            var door = new NSTZDoor { DoorType = "普通门", DoorCurve = new LineCurve(P(0, 0), P(900, 0)) };
            var doorBack = Assert.IsType<NSTZDoor>(Proto_To_NSObj.TZCadToNSGeo(new NSSynchronize.NSGeoMessage { GeoType = (byte)HeaderTag.HEADER_TZDOOR, GeoBuf = Newtonsoft.Json.JsonConvert.SerializeObject(door) }));
            Assert.Equal("普通门", doorBack.DoorType);
            // An empty JSON object with the window tag still yields a window, while an unknown tag
            // such as 1 yields null.
            Assert.IsType<NSTZWindow>(Proto_To_NSObj.TZCadToNSGeo(new NSSynchronize.NSGeoMessage { GeoType = (byte)HeaderTag.HEADER_TZWINDOW, GeoBuf = "{}" }));
            Assert.Null(Proto_To_NSObj.TZCadToNSGeo(new NSSynchronize.NSGeoMessage { GeoType = 1, GeoBuf = "{}" }));
        }

        [Fact]
        public void RevitTypeParametersAndParameterEquality()
        {
            var definition = new TextDefinition { Name = "宽度" };
            var width = new NSRvtParameter { Defination = definition, UniqueId = Guid.NewGuid(), ElementId = 3, StorageType = typeof(double) };
            // The type starts with one known parameter, whose value 1.0 is replaced by 2.0 next.
            var type = new NSRvtType(new NSRvtFamily("f"), new Dictionary<NSRvtParameter, object> { [width] = 1.0 });
            Assert.True(type.SetTypeParameter(width, 2.0));
            Assert.True(type.GetTypeParameter(width, out object value));
            Assert.Equal(2.0, value);
            var unknown = new NSRvtParameter { UniqueId = Guid.NewGuid() };
            // A parameter with another UniqueId is unknown to the type, so both setting and
            // reading it return false.
            Assert.False(type.SetTypeParameter(unknown, 1.0));
            Assert.False(type.GetTypeParameter(unknown, out _));

            // A separate parameter object with the same definition instance and the same fields
            // counts as equal and hashes alike.
            var same = new NSRvtParameter { Defination = definition, UniqueId = width.UniqueId, ElementId = 3, StorageType = typeof(double) };
            Assert.True(width.Equals((object)same));
            Assert.Equal(width.GetHashCode(), same.GetHashCode());
            // A different definition object with the same name makes the parameters unequal, and
            // comparing with a plain string returns false.
            Assert.False(width.Equals(new NSRvtParameter { Defination = new TextDefinition { Name = "宽度" }, UniqueId = width.UniqueId, ElementId = 3, StorageType = typeof(double) }));
            Assert.False(width.Equals("宽度"));

            // The four named members map to English key names, and a value outside them, here 9,
            // maps to null.
            Assert.Equal(new[] { "Layer", "ColorIndex", "LineType", "LineWeight", null },
                new[] { CadExtraDataType.图层, CadExtraDataType.颜色, CadExtraDataType.线型, CadExtraDataType.线宽, (CadExtraDataType)9 }.Select(CadExtraData.GetEnumTypeEngName));
        }

        /// <summary>
        /// Gives the tests a definition type they can construct.
        /// </summary>
        private class TextDefinition : ParameterDefination
        {
        }
    }
}
