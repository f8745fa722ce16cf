/*
 * Packs geometry into NSGeoMessage objects for transfer: a GeoType code plus a JSON GeoBuf, with
 * Layer and TextContent always left empty. NSGeo objects use their own ToJSON so that
 * CommonObject.FromJSON can rebuild them. Block and hatch wrappers go through Json.NET and are
 * read back by GetCadBlockRef and GetCadHatch in Proto_To_NSObj.
 */
using Newtonsoft.Json;
using NSGeo.Geometry;
using NSGeo.Runtime;
using NSSynchronize;

namespace DordaVel
{
    public static class NSObj_To_Proto
    {

        /// <summary>
        /// 返回CAD点类型
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public static NSGeoMessage NSPoint2Proto(Point point)
        {
            string geoBuf = point.ToJSON(new NSGeo.FileIO.SerializationOptions());
            return new NSGeoMessage() { GeoType = (int)NSEnumCadGeoType.CADPOINT, GeoBuf = geoBuf, Layer = "", TextContent = "" };
        }

        /// <summary>
        /// 返回CAD曲线类型
        /// </summary>
        /// <param name="curve"></param>
        /// <returns></returns>
        public static NSGeoMessage NSCurve2Proto(Curve curve)
        {
            int bottomType; //1-直线，2-圆，3-圆弧，4-多段线
            // Case order matters: a full circle is also an ArcCurve, so the IsCircle case must
            // come before the plain ArcCurve case, or every circle would be tagged as an arc.
            switch (curve)
            {
                case LineCurve _:
                    bottomType = (int)NSEnumCadGeoType.SINGLE_LINE;
                    break;
                case ArcCurve c when c.IsCircle():
                    bottomType = (int)NSEnumCadGeoType.CIRCLE;
                    break;
                case ArcCurve _:
                    bottomType = (int)NSEnumCadGeoType.ARC_LINE;
                    break;
                case PolyCurve _:
                case PolylineCurve _:
                    bottomType = (int)NSEnumCadGeoType.PLINE;
                    break;
                default:
                    // Other curve types still get their JSON but carry 10086 as the type code.
                    bottomType = 10086; //不支持的类型
                    break;
            }

            string geoBuf = curve.ToJSON(new NSGeo.FileIO.SerializationOptions());
            return new NSGeoMessage() { GeoType = bottomType, GeoBuf = geoBuf, Layer = "", TextContent = "" };
        }

        /// <summary>
        /// 返回CAD文字类型
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static NSGeoMessage NSText2Proto(TextEntity text)
        {
            string geoBuf = text.ToJSON(new NSGeo.FileIO.SerializationOptions());
            // Every TextEntity is tagged TEXT; the MTEXT code is not produced here.
            return new NSGeoMessage() { GeoType = (int)NSEnumCadGeoType.TEXT, GeoBuf = geoBuf, Layer = "", TextContent = "" };
        }

        /// <summary>
        /// 返回CAD块类型
        /// </summary>
        /// <param name="block"></param>
        /// <returns></returns>
        public static NSGeoMessage NSBlock2Proto(NSCadBlockRef block)
        {
            string geoBuf = JsonConvert.SerializeObject(block);
            // Blocks use the literal code 10 and hatches use 11, rather than enum members.
            return new NSGeoMessage() { GeoType = 10, GeoBuf = geoBuf, Layer = "", TextContent = "" };
        }

        /// <summary>
        /// 返回CAD图案类型
        /// </summary>
        /// <param name="hatch"></param>
        /// <returns></returns>
        public static NSGeoMessage NSCadHatch2Proto(NSCadHatch hatch)
        {
            string geoBuf = JsonConvert.SerializeObject(hatch);
            return new NSGeoMessage() { GeoType = 11, GeoBuf = geoBuf, Layer = "", TextContent = "" };
        }

    }
}
