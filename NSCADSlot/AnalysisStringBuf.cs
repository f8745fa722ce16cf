/*
 * Turns geometry messages into AutoCAD entities. SetCadCommonObj reads the message's type code,
 * has DordaVel.Proto_To_NSObj decode it, and passes the result to the matching TransToCadObj
 * overload for points, lines, arcs or circles, polylines, text, block references or hatches. After
 * building its entity, each overload calls SetCadExtraData, which copies layer, colour, linetype
 * and line weight from the source's user strings; CheckIfLayerExist creates missing layers in its
 * own transaction. Hatch and block conversion reuse the curve overloads for boundary and inner
 * geometry. Block conversion and layer checks open transactions on CADBasic's current database, so
 * an open document is needed.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using NSSynchronize;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NSCADSlot
{
    /// <summary>
    /// Stateless static converter: every call that touches the drawing goes through
    /// CADBasic.GetCurDb, so results depend on whichever document is current at call time.
    /// </summary>
    public static class AnalysisStringBuf
    {
        #region cad端几何转换
        /// <summary>
        /// 根据GeoMessage类型，反序列化为不同类型的NSGEO类型
        /// </summary>
        /// <param name="geoMessage"></param>
        /// <returns></returns>
        public static Entity SetCadCommonObj(NSGeoMessage geoMessage)
        {
            Entity entity;
            // The switch picks a decode-and-convert path from the integer type code; any code not
            // listed falls to default and returns null, so callers must expect null as well as the
            // nulls the block path can return.
            switch (geoMessage.GeoType)
            {
                case (int)DordaVel.NSEnumCadGeoType.CADPOINT:
                    // The cast throws InvalidCastException if the decoded object is not an NSGeo
                    // point, and that exception leaves this method unhandled.
                    NSGeo.Geometry.Point point = (NSGeo.Geometry.Point)DordaVel.Proto_To_NSObj.CadToNSGeo(geoMessage);
                    entity = TransToCadObj(point);
                    break;
                case (int)DordaVel.NSEnumCadGeoType.SINGLE_LINE:
                    NSGeo.Geometry.LineCurve lineCurve = (NSGeo.Geometry.LineCurve)DordaVel.Proto_To_NSObj.CadToNSGeo(geoMessage);
                    entity = TransToCadObj(lineCurve);
                    break;
                case (int)DordaVel.NSEnumCadGeoType.CIRCLE:
                // Circles and arcs share one path; the ArcCurve overload tells them apart with
                // IsCircle and IsArc and may return null when neither holds.
                case (int)DordaVel.NSEnumCadGeoType.ARC_LINE:
                    NSGeo.Geometry.ArcCurve arcCurve = (NSGeo.Geometry.ArcCurve)DordaVel.Proto_To_NSObj.CadToNSGeo(geoMessage);
                    entity = TransToCadObj(arcCurve);
                    break;
                case (int)DordaVel.NSEnumCadGeoType.PLINE:
                    // A polyline message is first decoded as a PolylineCurve of straight spans; if
                    // the cast or the conversion throws, the message is decoded a second time as a
                    // PolyCurve, which can carry arc spans. An exception inside the catch
                    // propagates to the caller.
                    try
                    {
                        NSGeo.Geometry.PolylineCurve polylineCurve = (NSGeo.Geometry.PolylineCurve)DordaVel.Proto_To_NSObj.CadToNSGeo(geoMessage);
                        entity = TransToCadObj(polylineCurve);
                        break;
                    }
                    catch
                    {
                        NSGeo.Geometry.PolyCurve polycurve = (NSGeo.Geometry.PolyCurve)DordaVel.Proto_To_NSObj.CadToNSGeo(geoMessage);
                        entity = TransToCadObj(polycurve);
                    }
                    break;
                case (int)DordaVel.NSEnumCadGeoType.TEXT:
                case (int)DordaVel.NSEnumCadGeoType.MTEXT:
                    NSGeo.Geometry.TextEntity text = (NSGeo.Geometry.TextEntity)DordaVel.Proto_To_NSObj.CadToNSGeo(geoMessage);
                    entity = TransToCadObj(text, geoMessage.GeoType);
                    break;
                case 10:
                    // Code 10 goes through GetCadBlockRef instead of CadToNSGeo, since the block
                    // overload needs the block's name, position, rotation and inner geometry
                    // rather than a single curve.
                    var nSBlockRef = DordaVel.Proto_To_NSObj.GetCadBlockRef(geoMessage);
                    // Block conversion writes to the drawing database itself and returns null when
                    // the name is invalid or already defined; only a new definition yields a
                    // reference to return.
                    entity = TransToCadObj(nSBlockRef);
                    break;
                case 11:
                    // Code 11 is decoded by GetCadHatch into the hatch object whose loops, pattern
                    // name, angle and scale the hatch overload reads.
                    var nSHatch = DordaVel.Proto_To_NSObj.GetCadHatch(geoMessage);
                    entity = TransToCadObj(nSHatch);
                    break;
                default:
                    entity = null;
                    break;
            }
            return entity;
        }

        #region 简单图元

        /// <summary>
        /// NSPoint转Cad点
        /// </summary>
        /// <param name="nSpoint"></param>
        /// <returns></returns>
        private static Entity TransToCadObj(NSGeo.Geometry.Point nSpoint)
        {
            // Z is kept, so the DBPoint sits at the full 3D location.
            Point3d cadPoint = TransNSPoint3d(nSpoint.Location);
            Entity e = new DBPoint(cadPoint);
            SetCadExtraData(nSpoint, ref e);
            return e;
        }

        /// <summary>
        /// NSLine 转Cad Line
        /// </summary>
        /// <param name="nSline"></param>
        /// <returns></returns>
        private static Entity TransToCadObj(NSGeo.Geometry.LineCurve nSline)
        {
            Point3d startPoint = TransNSPoint3d(nSline.Line.From);
            Point3d endPoint = TransNSPoint3d(nSline.Line.To);
            // Both endpoints keep their Z values; the line is built straight from the NSGeo line's
            // From and To.
            Entity TransLine = new Line(startPoint, endPoint);
            SetCadExtraData(nSline, ref TransLine);
            return TransLine;
        }

        /// <summary>
        /// nsArccurve转cadarc
        /// </summary>
        /// <param name="arcCurve"></param>
        /// <returns></returns>
        private static Entity TransToCadObj(NSGeo.Geometry.ArcCurve arcCurve)
        {
            if (arcCurve.IsCircle())
            {
                NSGeo.Geometry.Circle circle = default;
                // A tolerance of 0.001 is passed to TryGetCircle; the centre, normal and radius
                // are then copied unchanged into the AutoCAD circle.
                arcCurve.TryGetCircle(ref circle, 0.001);
                Point3d center = TransNSPoint3d(circle.Center);
                Vector3d normal = TransNSVector3d(circle.Normal);
                Entity cadCircle = new Circle(center, normal, circle.Radius);
                SetCadExtraData(arcCurve, ref cadCircle);
                return cadCircle;
            }
            else if (arcCurve.IsArc())
            {
                NSGeo.Geometry.Arc arc = default;
                arcCurve.TryGetArc(ref arc, 0.001);
                Point3d center = TransNSPoint3d(arc.Center);
                // The arc keeps its plane's normal. Its angles, given from its plane's X axis, are
                // taken from the X axis that AutoCAD gives a plane with that normal.
                Vector3d normal = TransNSVector3d(arc.Plane.Normal);
                double startAngle = Vector3d.XAxis.TransformBy(Matrix3d.PlaneToWorld(normal)).GetAngleTo(TransNSPoint3d(arc.StartPoint) - center, normal);
                // The end angle is the start angle plus the NSGeo sweep (EndAngle − StartAngle),
                // so only the sweep, not the NSGeo angle values, carries over. Example: normal
                // (0,0,1), centre (0,0), start point (0,5): the reference axis is the world X
                // axis, startAngle = π/2, and a sweep of π/2 gives an end angle of π.
                Entity cadArc = new Arc(center, normal, arc.Radius, startAngle, startAngle + arc.EndAngle - arc.StartAngle);
                SetCadExtraData(arcCurve, ref cadArc);
                return cadArc;
            }
            // Reached when the curve is neither a circle nor an arc; the null flows back through
            // SetCadCommonObj or is skipped by the hatch and block loops.
            return null;
        }

        #endregion 简单图元

        #region 多段线

        /// <summary>
        /// 有弧线的多段线
        /// </summary>
        /// <param name="polyCurve"></param>
        /// <returns></returns>
        private static Entity TransToCadObj(NSGeo.Geometry.PolyCurve polyCurve)
        {
            // Only X and Y of each vertex are written, so Z values are dropped and the polyline
            // keeps its default elevation and normal. n spans give n+1 vertices: each span's
            // start, plus the end of the last span.
            Autodesk.AutoCAD.DatabaseServices.Polyline polyline = new Polyline();
            for (int i = 0; i < polyCurve.SpanCount; i++)
            {
                NSGeo.Geometry.Curve segCurve = polyCurve.SegmentCurve(i);
                if (segCurve.IsArc())
                {
                    NSGeo.Geometry.Arc arcSeg = default;
                    segCurve.TryGetArc(ref arcSeg, 0.001);
                    NSGeo.Geometry.Point3d startPnt = arcSeg.StartPoint;
                    NSGeo.Geometry.Point3d endPnt = arcSeg.EndPoint;
                    NSGeo.Geometry.Point3d midPnt = arcSeg.MidPoint;
                    // The bulge is derived from three points on the arc, so it works for arcs of
                    // either direction without needing the centre or the angles.
                    double bulge = GetPolylineBulge(startPnt, endPnt, midPnt);
                    // Each span writes its start vertex at index i, so vertex i carries the bulge
                    // of span i. Spans that are not arcs are written as straight ones.
                    polyline.AddVertexAt(
                        i,
                        new Autodesk.AutoCAD.Geometry.Point2d(startPnt.X, startPnt.Y),
                        bulge,
                        0,
                        0);
                    // The final vertex gets the same bulge value as the last span's start vertex.
                    if (i == polyCurve.SpanCount - 1) // 如果是最后一个弧段，添加最后一个顶点
                    {
                        polyline.AddVertexAt(
                            i + 1,
                            new Autodesk.AutoCAD.Geometry.Point2d(endPnt.X, endPnt.Y),
                            bulge,
                            0,
                            0);
                    }
                }
                else
                {
                    polyline.AddVertexAt(i, new Autodesk.AutoCAD.Geometry.Point2d(segCurve.PointAtStart.X, segCurve.PointAtStart.Y), 0, 0, 0);
                    if (i == polyCurve.SpanCount - 1) // 如果是最后一段，添加最后一个顶点
                    {
                        polyline.AddVertexAt(i + 1, new Autodesk.AutoCAD.Geometry.Point2d(segCurve.PointAtEnd.X, segCurve.PointAtEnd.Y), 0, 0, 0);
                    }
                }
            }
            Entity TransPoly = polyline;
            SetCadExtraData(polyCurve, ref TransPoly);
            return TransPoly;
        }

        /// <summary>
        /// 根据起始点，终止点和弧线中点计算凸度
        /// </summary>
        /// <param name="startPoint"></param>
        /// <param name="endPoint"></param>
        /// <param name="bulgeCenter"></param>
        /// <returns></returns>
        private static double GetPolylineBulge(NSGeo.Geometry.Point3d startPoint, NSGeo.Geometry.Point3d endPoint, NSGeo.Geometry.Point3d bulgeCenter)
        {
            // direction is the sign of the 2D cross product (mid − start) × (end − start); it is
            // +1 when the arc turns counterclockwise, matching AutoCAD's positive bulge, −1 for
            // clockwise, and 0 when the mid point lies on the chord. Example: start (0,0), end
            // (2,0), mid (1,−1) gives 1·0 − (−1)·2 = 2, so direction = +1.
            double direction = Math.Sign((bulgeCenter.X - startPoint.X) * (endPoint.Y - startPoint.Y) - (bulgeCenter.Y - startPoint.Y) * (endPoint.X - startPoint.X));
            // The bulge magnitude is twice the mid point's offset from the chord divided by the
            // chord length, computed here as a Y offset over the X extent; the ratio is the same
            // for any chord slope. Example: start (0,0), end (2,0), mid (1,−1): |(−2 − 0) / 2| =
            // 1, a semicircle, so the bulge is +1.
            double bulge = Math.Abs((2 * bulgeCenter.Y - (startPoint.Y + endPoint.Y)) / (endPoint.X - startPoint.X)) * direction;
            // A vertical chord makes the X extent zero, so the first formula gives NaN or
            // infinity; the fallback uses the X offset over the Y extent instead. Example: start
            // (0,0), end (0,2), mid (1,1): |(0 + 0 − 2) / 2| = 1 with direction +1. If start and
            // end coincide, both denominators are zero and the result is NaN.
            if (double.IsInfinity(bulge) || double.IsNaN(bulge))
            {
                bulge = Math.Abs((startPoint.X + endPoint.X - 2 * bulgeCenter.X) / (endPoint.Y - startPoint.Y)) * direction;
            }
            return bulge;
        }

        /// <summary>
        /// 直线平面多段线
        /// </summary>
        /// <param name="polyLineCurve"></param>
        /// <returns></returns>
        private static Entity TransToCadObj(NSGeo.Geometry.PolylineCurve polyLineCurve)
        {
            // The return value of TryGetPolyline is ignored.
            polyLineCurve.TryGetPolyline(out NSGeo.Geometry.Polyline nsPolyline);
            // The capacity is the vertex count; each vertex keeps only X and Y and gets a zero
            // bulge and zero widths, so every segment is straight.
            Polyline cadPolyLine = new Autodesk.AutoCAD.DatabaseServices.Polyline(nsPolyline.Count);
            for (int i = 0; i < nsPolyline.Count; i++)
            {
                Point3d newPoint = TransNSPoint3d(nsPolyline[i]);
                cadPolyLine.AddVertexAt(i, new Autodesk.AutoCAD.Geometry.Point2d(newPoint.X, newPoint.Y), 0, 0, 0);
            }
            Entity TransPoly = cadPolyLine;
            SetCadExtraData(polyLineCurve, ref TransPoly);
            // cadPolyLine and TransPoly are the same object, so the extra data set through
            // TransPoly is present on the returned polyline.
            return cadPolyLine;
        }

        #endregion 多段线

        #region 标注

        /// <summary>
        /// 标注转CAD文本
        /// </summary>
        /// <param name="textEntity"></param>
        /// <param name="geotype"></param>
        /// <returns></returns>
        private static Entity TransToCadObj(NSGeo.Geometry.TextEntity textEntity, int geotype)
        {
            // The TEXT code builds single-line DBText; any other code, MTEXT from SetCadCommonObj,
            // builds MText. Block inner text always comes in with the TEXT code.
            if (geotype == (int)DordaVel.NSEnumCadGeoType.TEXT) //TextEntity
            {
                Autodesk.AutoCAD.DatabaseServices.DBText dBText = new DBText
                {
                    TextString = textEntity.PlainText,
                    Position = TransNSPoint3d(textEntity.Plane.Origin),
                    Height = textEntity.TextHeight,
                    Normal = TransNSVector3d(textEntity.Plane.Normal),
                    Rotation = textEntity.TextRotationRadians
                };
                try
                {
                    // Convert.ToInt32 turns a missing (null) Attachment string into 0 and throws
                    // on a non-numeric one; the catch rethrows, so bad text data aborts the whole
                    // conversion. Values with no matching case leave the DBText's default
                    // justification.
                    string attachment = textEntity.GetUserString("Attachment");
                    var atType = (DordaVel.CadTextAttachmentType)Convert.ToInt32(attachment);
                    SetCadTextAttachment(dBText, atType);

                }
                catch (Exception)
                {
                    throw;
                }
                try
                {
                    // Width factor is applied only when the user string exists; a present but
                    // non-numeric value throws out of the method.
                    var widthFactor = textEntity.GetUserString("WidthFactor");
                    if (widthFactor != null)
                    {
                        dBText.WidthFactor = Convert.ToDouble(widthFactor);
                    }
                }
                catch (Exception)
                {
                    throw;
                }
                // The alignment point is set equal to the position, so the plane origin serves as
                // the anchor whether or not the justification set above is left/baseline.
                dBText.AlignmentPoint = dBText.Position;
                Entity transEntity = dBText;
                SetCadExtraData(textEntity, ref transEntity);
                return dBText;

            }
            else //MTextEntity
            {
                // MText takes the plain text as its contents, with height, location and normal
                // copied from the text entity; the width is left at its default.
                Autodesk.AutoCAD.DatabaseServices.MText mText = new MText()
                {
                    Contents = textEntity.PlainText,
                    TextHeight = textEntity.TextHeight,
                    Location = TransNSPoint3d(textEntity.Plane.Origin),
                    Normal = TransNSVector3d(textEntity.Plane.Normal)
                };
                Entity transEntity = mText;
                try
                {
                    string attachment = textEntity.GetUserString("Attatchment");
                    // Same conversion rules as the DBText branch: a missing value becomes 0, a
                    // non-numeric one throws, and an unmatched value leaves the default
                    // attachment.
                    var atType = (DordaVel.CadTextAttachmentType)Convert.ToInt32(attachment);
                    SetCadTextAttachment(mText, atType);
                }
                catch (Exception)
                {
                    throw;
                }
                SetCadExtraData(textEntity, ref transEntity);
                return mText;
            }
        }

        /// <summary>
        /// 对齐方式转MTextEntity的Attachment
        /// </summary>
        /// <param name="text"></param>
        /// <param name="atType"></param>
        private static void SetCadTextAttachment(Autodesk.AutoCAD.DatabaseServices.MText text, DordaVel.CadTextAttachmentType atType)
        {
            // Maps each of the nine alignment values to the MText AttachmentPoint on the same
            // corner or edge midpoint; any other value leaves Attachment unchanged.
            switch (atType)
            {
                case DordaVel.CadTextAttachmentType.左上角:
                    text.Attachment = AttachmentPoint.TopLeft;
                    break;
                case DordaVel.CadTextAttachmentType.上中心:
                    text.Attachment = AttachmentPoint.TopCenter;
                    break;
                case DordaVel.CadTextAttachmentType.右上角:
                    text.Attachment = AttachmentPoint.TopRight;
                    break;
                case DordaVel.CadTextAttachmentType.左中心:
                    text.Attachment = AttachmentPoint.MiddleLeft;
                    break;
                case DordaVel.CadTextAttachmentType.中心对齐:
                    text.Attachment = AttachmentPoint.MiddleCenter;
                    break;
                case DordaVel.CadTextAttachmentType.右中心:
                    text.Attachment = AttachmentPoint.MiddleRight;
                    break;
                case DordaVel.CadTextAttachmentType.左下角:
                    text.Attachment = AttachmentPoint.BottomLeft;
                    break;
                case DordaVel.CadTextAttachmentType.下中心:
                    text.Attachment = AttachmentPoint.BottomMid;
                    break;
                case DordaVel.CadTextAttachmentType.右下角:
                    text.Attachment = AttachmentPoint.BottomRight;
                    break;
            }
        }

        /// <summary>
        /// 对齐方式转TextEntity的TextHroizontalMode和VerticalMode
        /// </summary>
        /// <param name="text"></param>
        /// <param name="atType"></param>
        private static void SetCadTextAttachment(Autodesk.AutoCAD.DatabaseServices.DBText text, DordaVel.CadTextAttachmentType atType)
        {
            // DBText has no single attachment property, so each alignment value sets a horizontal
            // and a vertical mode pair; any other value leaves both modes unchanged.
            switch (atType)
            {
                case DordaVel.CadTextAttachmentType.左上角:
                    text.HorizontalMode = TextHorizontalMode.TextLeft;
                    text.VerticalMode = TextVerticalMode.TextTop;
                    break;
                case DordaVel.CadTextAttachmentType.上中心:
                    text.HorizontalMode = TextHorizontalMode.TextCenter;
                    text.VerticalMode = TextVerticalMode.TextTop;
                    break;
                case DordaVel.CadTextAttachmentType.右上角:
                    text.HorizontalMode = TextHorizontalMode.TextRight;
                    text.VerticalMode = TextVerticalMode.TextTop;
                    break;
                case DordaVel.CadTextAttachmentType.左中心:
                    text.HorizontalMode = TextHorizontalMode.TextLeft;
                    text.VerticalMode = TextVerticalMode.TextVerticalMid;
                    break;

                case DordaVel.CadTextAttachmentType.中心对齐:
                    text.HorizontalMode = TextHorizontalMode.TextCenter;
                    text.VerticalMode = TextVerticalMode.TextVerticalMid;
                    break;
                case DordaVel.CadTextAttachmentType.右中心:
                    text.HorizontalMode = TextHorizontalMode.TextRight;
                    text.VerticalMode = TextVerticalMode.TextVerticalMid;
                    break;
                case DordaVel.CadTextAttachmentType.左下角:
                    text.HorizontalMode = TextHorizontalMode.TextLeft;
                    text.VerticalMode = TextVerticalMode.TextBottom;
                    break;
                case DordaVel.CadTextAttachmentType.下中心:
                    text.HorizontalMode = TextHorizontalMode.TextCenter;
                    text.VerticalMode = TextVerticalMode.TextBottom;
                    break;
                case DordaVel.CadTextAttachmentType.右下角:
                    text.HorizontalMode = TextHorizontalMode.TextRight;
                    text.VerticalMode = TextVerticalMode.TextBottom;
                    break;
            }
        }

        #endregion 标注

        /// <summary>
        /// 自定义填充转Cad填充
        /// </summary>
        /// <param name="nSHatch"></param>
        /// <returns></returns>
        private static Entity TransToCadObj(DordaVel.NSCadHatch nSHatch)
        {
            List<NSGeo.Geometry.Curve> loopCurves = nSHatch.GetHatchLoopCurves();
            var hatchLoop = new HatchLoop(HatchLoopTypes.Polyline);
            var ids = new ObjectIdCollection();
            // Layer, PatternScale and ColorIndex are only starting values: PatternScale is
            // replaced from nSHatch below, SetCadExtraData always resets the layer, and it
            // replaces the colour when the hatch carries a ColorIndex or EntityColor string.
            Hatch cadFill = new Hatch()
            {
                Layer = "0",
                PatternScale = 0.5,
                ColorIndex = 1
            };

            // 循环遍历填充外环里面包含的图元集
            HatchLoop cadHatchloop = new HatchLoop(HatchLoopTypes.Default);

            // Each boundary curve is converted to a temporary entity through the generic curve
            // overload, only its geometry is read, and the using declaration disposes it at the
            // end of the iteration. Curve types that overload does not handle give null and are
            // skipped.
            foreach (var curve in loopCurves)
            {
                using Entity transLoopCurve = TransToCadObj(curve);
                if (transLoopCurve == null) { continue; }

                // Lines, arcs and circles each become a separate one-curve loop: the shared
                // cadHatchloop is cleared, given the single 2D curve and appended. Polylines get a
                // fresh polyline loop of their own.
                switch (transLoopCurve)
                {
                    case Autodesk.AutoCAD.DatabaseServices.Line cadLine:
                        var line2d = new Autodesk.AutoCAD.Geometry.LineSegment2d(
                            new Autodesk.AutoCAD.Geometry.Point2d(cadLine.StartPoint.X, cadLine.StartPoint.Y),
                            new Autodesk.AutoCAD.Geometry.Point2d(cadLine.EndPoint.X, cadLine.EndPoint.Y));
                        cadHatchloop.Curves.Clear();
                        cadHatchloop.Curves.Add(line2d);
                        cadFill.AppendLoop(cadHatchloop);
                        continue;

                    case Autodesk.AutoCAD.DatabaseServices.Arc cadArc:
                        var startPoint = cadArc.StartPoint;
                        var centerPoint = cadArc.Center;
                        var vect = new Autodesk.AutoCAD.Geometry.Vector2d(startPoint.X - centerPoint.X, startPoint.Y - centerPoint.Y);
                        // The arc is rebuilt from its centre, radius and sweep, with a reference
                        // vector that points from the centre toward the start point; it turns
                        // clockwise seen from above when its normal points down.
                        var arc2d = new Autodesk.AutoCAD.Geometry.CircularArc2d(new Autodesk.AutoCAD.Geometry.Point2d(cadArc.Center.X, cadArc.Center.Y), cadArc.Radius, 0, cadArc.TotalAngle, vect, cadArc.Normal.Z < 0);
                        // The 2D arc runs from angle 0 to TotalAngle, measured from the reference
                        // vector. Example: centre (0,0), start (1,0), TotalAngle π/2, normal up: a
                        // quarter arc from (1,0) to (0,1).
                        cadHatchloop.Curves.Clear();
                        cadHatchloop.Curves.Add(arc2d);
                        cadFill.AppendLoop(cadHatchloop);
                        continue;

                    case Autodesk.AutoCAD.DatabaseServices.Circle cadCircle:
                        // A circle becomes a full 2D circular arc with the same centre and radius;
                        // its Z and normal are dropped.
                        var cir2d = new Autodesk.AutoCAD.Geometry.CircularArc2d(new Autodesk.AutoCAD.Geometry.Point2d(cadCircle.Center.X, cadCircle.Center.Y), cadCircle.Radius);
                        cadHatchloop.Curves.Clear();
                        cadHatchloop.Curves.Add(cir2d);
                        cadFill.AppendLoop(cadHatchloop);
                        continue;

                    case Autodesk.AutoCAD.DatabaseServices.Polyline pl:

                        var plhatchLoop = new HatchLoop(HatchLoopTypes.Polyline);
                        // The loop copies each vertex's 2D point and bulge, so arc spans written
                        // by the PolyCurve overload keep their curvature in the boundary.
                        for (int i = 0; i < pl.NumberOfVertices; i++)
                        {
                            // Vertices(i) also can use this to get LWvertex
                            // Convert LWvertex to BulgeVertex for HatchLoop argument list.
                            var bv = new BulgeVertex(pl.GetPoint2dAt(i), pl.GetBulgeAt(i));
                            plhatchLoop.Polyline.Add(bv);
                        }
                        cadFill.AppendLoop(plhatchLoop);
                        continue;
                }
            }
            // The pattern is set after all loops are appended and before EvaluateHatch, so
            // evaluation uses the final loops and the predefined pattern named by HatchType, with
            // its angle and scale.
            cadFill.SetHatchPattern(HatchPatternType.PreDefined, nSHatch.HatchType);
            cadFill.PatternAngle = nSHatch.Angle;
            cadFill.PatternScale = nSHatch.Scale;
            cadFill.HatchStyle = HatchStyle.Normal;
            cadFill.EvaluateHatch(true);
            Entity transEntity = cadFill;
            // The explicit type argument selects the user-string overload for hatch objects
            // instead of the GeometryBase one.
            SetCadExtraData<DordaVel.NSCadHatch>(nSHatch, ref transEntity);
            return cadFill;
        }

        /// <summary>
        /// 曲线转CAD图元
        /// </summary>
        /// <param name="nsCurve"></param>
        /// <returns></returns>
        private static Entity TransToCadObj(NSGeo.Geometry.Curve nsCurve)
        {
            // Dispatches on the runtime type, for callers holding a plain Curve; any other curve
            // type returns null.
            switch (nsCurve)
            {
                case NSGeo.Geometry.LineCurve nsLineCurve:
                    return TransToCadObj(nsLineCurve);

                case NSGeo.Geometry.PolylineCurve nsPolyLineCurve:
                    return TransToCadObj(nsPolyLineCurve);

                case NSGeo.Geometry.PolyCurve polycurve:
                    return TransToCadObj(polycurve);

                case NSGeo.Geometry.ArcCurve arcCurve:
                    return TransToCadObj(arcCurve);

                default:
                    return null;
            }
        }

        /// <summary>
        /// 图块转CAD图块
        /// </summary>
        /// <param name="nSBlockRef"></param>
        /// <returns></returns>
        private static Entity TransToCadObj(DordaVel.NSCadBlockRef nSBlockRef, BlockTableRecord owner = null)
        {
            // The insertion point is computed first because both the existing-name and the
            // new-definition branches use it.
            Point3d point3d = TransNSPoint3d(nSBlockRef.GetBlockPosition());

            Database db = CADBasic.GetCurDb();

            var ed = CADBasic.GetEditor();
            Autodesk.AutoCAD.DatabaseServices.BlockReference bref = null;
            using (var tran = db.TransactionManager.StartTransaction())
            {
                BlockTable bt = (BlockTable)tran.GetObject(db.BlockTableId, OpenMode.ForRead); //获取块表
                // The block table record is created before the name is checked; the branches that
                // end without adding it to the table dispose it.
                BlockTableRecord newBlockTr = new BlockTableRecord();//创建一个块表记录，用于新图块的注册
                string blockName = "";//任意取得块名
                try
                {
                    // ValidateSymbolName throws on an unusable name; the catch only writes a
                    // message, so blockName stays empty and the method returns null with nothing
                    // added.
                    SymbolUtilityServices.ValidateSymbolName(nSBlockRef.GetBlockName(), false);  //字符合法性检验
                    blockName = nSBlockRef.GetBlockName();  //若检验通过，则存储为块名

                    // When the name is already defined, the message's inner geometry is ignored: a
                    // reference to the existing definition is added to owner, or to model space
                    // when owner is null, committed, and null is returned so callers do not add it
                    // again.
                    if (bt.Has(blockName))  //如果文件中已经存在相同名称的图块
                    {
                        ed.WriteMessage("\n图中已存在相同名称的块参照,将在新定位中插入原图的同名块");
                        BlockReference br = new BlockReference(point3d, bt[blockName]);//插入已有定义,定义反映到本地
                        // owner is non-null only for nested blocks, where the reference goes into
                        // the enclosing new definition rather than into model space.
                        BlockTableRecord currSpace = owner ?? tran.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                        br.Rotation = nSBlockRef.Rotation;
                        Entity transEntitySameBlock = br;
                        SetCadExtraData<DordaVel.NSCadBlockRef>(nSBlockRef, ref transEntitySameBlock);
                        currSpace.AppendEntity(br);  //将新创建的图元添加到块表记录中
                        tran.AddNewlyCreatedDBObject(br, true);  //将新块添加到事务管理器中
                        newBlockTr.Dispose();
                        tran.Commit();
                        return null;
                    }
                    else  //新块
                    {
                        newBlockTr.Name = blockName;  //把symbol赋值给newBtr
                    }
                }
                catch
                {
                    ed.WriteMessage("\n无效块名，请复核块" + nSBlockRef.GetBlockName() + "的名称");
                }

                // An empty name means validation failed, so the unused record is disposed and the
                // transaction is committed with no changes.
                if (blockName == "")
                {
                    newBlockTr.Dispose();
                    tran.Commit();
                    return null;
                }
                else
                {
                    // The block table was opened for read, so it is upgraded before Add; the new
                    // record must also be registered with the transaction to be saved on commit.
                    bt.UpgradeOpen();  //置数据库为可写状态
                    ObjectId btrId = bt.Add(newBlockTr);  //添加新建的块表记录，并返回其objectID
                    tran.AddNewlyCreatedDBObject(newBlockTr, true);  //添加新图块至图形数据库
                    // Inner curves are converted by type; a type not listed, or a conversion that
                    // returns null, is skipped instead of being appended.
                    foreach (NSGeo.Geometry.Curve nSCurve in nSBlockRef.GetInnerCurves())
                    {
                        Entity enLine = null;  //创建实体以添加到块参考
                        switch (nSCurve)
                        {
                            case NSGeo.Geometry.LineCurve nsLineCurve:
                                enLine = TransToCadObj(nsLineCurve);
                                break;

                            case NSGeo.Geometry.ArcCurve arcCurve:
                                enLine = TransToCadObj(arcCurve);
                                break;

                            case NSGeo.Geometry.PolyCurve polycurve:
                                enLine = TransToCadObj(polycurve);
                                break;

                            case NSGeo.Geometry.PolylineCurve plCurve:
                                enLine = TransToCadObj(plCurve);
                                break;
                        }
                        if (enLine != null)
                        {
                            newBlockTr.AppendEntity(enLine);  //在块定义内添加对象
                            tran.AddNewlyCreatedDBObject(enLine, true);  //添加对象到图形数据库
                        }
                    }
                    // Inner text always becomes DBText, whatever text type the source had, and
                    // this overload never returns null, so no check is needed.
                    foreach (var nSTextEntity in nSBlockRef.GetInnerText())
                    {
                        Entity enText = TransToCadObj(nSTextEntity, (int)DordaVel.NSEnumCadGeoType.TEXT);
                        newBlockTr.AppendEntity(enText);  //在块定义内添加对象
                        tran.AddNewlyCreatedDBObject(enText, true);  //添加对象到图形数据库
                    }
                    foreach (var nSPoint in nSBlockRef.GetInnerPoints())
                    {
                        // Point conversion always returns a DBPoint, so each inner point is
                        // appended without a null check.
                        Entity enPoint = TransToCadObj(nSPoint);
                        newBlockTr.AppendEntity(enPoint);  //在块定义内添加对象
                        tran.AddNewlyCreatedDBObject(enPoint, true);  //添加对象到图形数据库
                    }
                    foreach (var inNSBlockRef in nSBlockRef.GetNestedBlocks())
                    {
                        // Nested blocks recurse, each opening its own transaction on the same
                        // database while this one is still open. An existing nested name yields
                        // null here, as that reference has already been added into this block.
                        Entity enBlock = TransToCadObj(inNSBlockRef, newBlockTr);
                        if (enBlock != null)
                        {
                            newBlockTr.AppendEntity(enBlock);  //在块定义内添加对象
                            tran.AddNewlyCreatedDBObject(enBlock, true);  //添加对象到图形数据库
                        }
                    }

                    // The reference points at the new definition but is not appended to any space;
                    // the caller receives it outside the database once the transaction commits.
                    bref = new BlockReference(point3d, btrId);//插入引用
                    tran.Commit();
                }
            }
            // Rotation and extra data are applied after the transaction closes; SetCadExtraData
            // may open its own transaction to create the layer.
            bref.Rotation = nSBlockRef.Rotation;
            Entity transEntity = bref;
            SetCadExtraData<DordaVel.NSCadBlockRef>(nSBlockRef, ref transEntity);
            return bref;
        }
        #endregion cad端几何转换

        #region nsGeo端几何转换
        /// <summary>
        /// Coordinate-by-coordinate copy from NSGeo to AutoCAD types; the vector and plane helpers
        /// below work the same way.
        /// </summary>
        public static Point3d TransNSPoint3d(NSGeo.Geometry.Point3d location)
        {
            return new Point3d(location.X, location.Y, location.Z);
        }

        public static Vector3d TransNSVector3d(NSGeo.Geometry.Vector3d nSVector3d)
        {
            return new Vector3d(nSVector3d.X, nSVector3d.Y, nSVector3d.Z);
        }

        public static Autodesk.AutoCAD.Geometry.Plane TransNSPlane(NSGeo.Geometry.Plane plane)
        {
            return new Autodesk.AutoCAD.Geometry.Plane(TransNSPoint3d(plane.Origin), TransNSVector3d(plane.Normal));
        }

        #endregion nsGeo端几何转换

        #region CAD其余转换函数
        /// <summary>
        /// 识别NSObject唯一属性，并附加到Entity上
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="nSObject"></param>
        /// <param name="entity"></param>
        public static void SetCadExtraData<T>(T nSObject, ref Entity entity) where T : DordaVel.CustomClassWithUsersStrings
        {
            #region 图层
            // Steps run in a fixed order: layer, colour index, RGB colour, linetype, line weight.
            // The layer is always set, to "0" when the string is missing or empty; the later steps
            // change the entity only when their string is present. When both colour strings are
            // present, EntityColor is applied last and wins.
            string layer = nSObject.GetUserString("Layer");
            if (layer != null && layer != "")
            {
                CheckIfLayerExist(layer);
                entity.Layer = layer;
            }
            else
            {
                entity.Layer = "0";
            }
            #endregion 图层

            #region ColorIndex
            string colorIndexStr = nSObject.GetUserString("ColorIndex");
            if (colorIndexStr != null && colorIndexStr != "")
            {
                try
                {
                    int colorIndex = Convert.ToInt32(colorIndexStr);
                    // Index values outside 0 to 256 are ignored, and a non-numeric string throws
                    // inside the try and is ignored as well.
                    if (0 <= colorIndex && colorIndex <= 256)
                        entity.ColorIndex = colorIndex;
                }
                catch
                {
                }
            }
            #endregion ColorIndex

            #region color

            string entityColor = nSObject.GetUserString("EntityColor");
            if (entityColor != null && entityColor != "")
            {
                try
                {
                    // The string must be JSON that Newtonsoft can read as System.Drawing.Color;
                    // only R, G and B are copied, so alpha is dropped. Parse errors are ignored.
                    var rhinoColor = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Drawing.Color>(entityColor);
                    Autodesk.AutoCAD.Colors.Color color = Autodesk.AutoCAD.Colors.Color.FromRgb(rhinoColor.R, rhinoColor.G, rhinoColor.B);
                    entity.Color = color;
                }
                catch
                {
                }
            }

            #endregion color

            #region lineType
            string linetype = nSObject.GetUserString("LineType");
            if (linetype != null && linetype != "")
            {
                try
                {
                    // Any exception thrown when assigning the linetype name is swallowed, leaving
                    // the entity's linetype as it was.
                    entity.Linetype = linetype;
                }
                catch
                {
                }
            }
            #endregion lineTpye

            #region lineweight

            string lineWeight = nSObject.GetUserString("LineWeight");
            if (lineWeight != null && lineWeight != "")
            {
                try
                {
                    // Enum.Parse accepts a LineWeight member name or a numeric string; anything
                    // else throws and is ignored.
                    entity.LineWeight = (LineWeight)Enum.Parse(typeof(LineWeight), lineWeight);
                }
                catch
                {
                }
            }
            #endregion lineweight
        }

        /// <summary>
        /// 识别NSGeometry唯一属性，并附加到Entity上
        /// </summary>
        /// <param name="nSGeometry"></param>
        /// <param name="entity"></param>
        public static void SetCadExtraData(NSGeo.Geometry.GeometryBase nSGeometry, ref Entity entity)
        {
            #region 图层
            // Same order and rules as the generic overload, with an extra constant-width step for
            // polylines. Layer, LineType and LineWeight are read through GetUserStrings().Get; the
            // other keys through GetUserString.
            string layer = nSGeometry.GetUserStrings().Get("Layer");
            if (layer != null && layer != "")
            {
                CheckIfLayerExist(layer);
                entity.Layer = layer;
            }
            else
            {
                entity.Layer = "0";
            }
            #endregion 图层

            #region ColorIndex

            string colorIndexStr = nSGeometry.GetUserString("ColorIndex");
            if (colorIndexStr != null && colorIndexStr != "")
            {
                try
                {
                    int colorIndex = Convert.ToInt32(colorIndexStr);
                    if (0 <= colorIndex && colorIndex <= 256)
                        entity.ColorIndex = colorIndex;
                }
                catch
                {
                }
            }
            #endregion ColorIndex

            #region color

            string entityColor = nSGeometry.GetUserString("EntityColor");
            if (entityColor != null && entityColor != "")
            {
                try
                {
                    var rhinoColor = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Drawing.Color>(entityColor);
                    Autodesk.AutoCAD.Colors.Color color = Autodesk.AutoCAD.Colors.Color.FromRgb(rhinoColor.R, rhinoColor.G, rhinoColor.B);
                    entity.Color = color;
                }
                catch
                {

                }
            }
            #endregion color

            #region plconstantwidth

            string plConstantWidthStr = nSGeometry.GetUserString("PolylineConstantWidth");
            if (plConstantWidthStr != null && plConstantWidthStr != "")
            {
                // The cast throws for any entity that is not a lightweight polyline, and the catch
                // swallows it, so only polylines receive a constant width. Example: "0.5" gives a
                // constant width of 0.5.
                try
                {
                    ((Autodesk.AutoCAD.DatabaseServices.Polyline)entity).ConstantWidth = Convert.ToDouble(plConstantWidthStr);
                }
                catch
                {
                }
            }

            #endregion plconstantwidth

            #region linetype

            string linetype = nSGeometry.GetUserStrings().Get("LineType");
            if (linetype != null && linetype != "")
            {
                try
                {
                    entity.Linetype = linetype;
                }
                catch (Exception)
                {
                }
            }
            #endregion linetype

            #region lineweight
            string lineWeight = nSGeometry.GetUserStrings().Get("LineWeight");
            if (lineWeight != null && lineWeight != "")
            {
                try
                {
                    entity.LineWeight = (LineWeight)Enum.Parse(typeof(LineWeight), lineWeight);
                }
                catch
                {
                }
            }
            #endregion lineweight
        }


        /// <summary>
        /// 检测图层，如果不存在则创建图层
        /// </summary>
        /// <param name="layer"></param>
        public static void CheckIfLayerExist(string layer)
        {
            // Opens its own transaction on the current database each time it is called, so
            // converting many entities on one layer repeats the lookup; only the first call
            // creates the layer.
            Database curDb = CADBasic.GetCurDb();
            var ed = CADBasic.GetEditor();
            using (var tran = curDb.TransactionManager.StartTransaction())
            {
                LayerTable lt = (LayerTable)tran.GetObject(curDb.LayerTableId, OpenMode.ForRead); //获取图层表
                if (layer == null)
                {
                    layer = "0";
                }
                // A missing layer is created with default properties, added through the upgraded
                // table, registered with the transaction and reported on the command line before
                // the commit.
                if (!lt.Has(layer))
                {
                    LayerTableRecord acLayerTblRec = new LayerTableRecord();
                    acLayerTblRec.Name = layer;
                    lt.UpgradeOpen();
                    lt.Add(acLayerTblRec);
                    tran.AddNewlyCreatedDBObject(acLayerTblRec, true);
                    ed.WriteMessage("未找到" + layer + "图层，gama已新建该图层");
                }
                tran.Commit();
            }
        }
        #endregion CAD其余转换函数

    }
}
