/*
 * Unpacks NSGeoMessage objects built by NSObj_To_Proto. CadToNSGeo and TZCadToNSGeo both pick a
 * decoder from GeoType, read it against two different enums, and return null for codes they do not
 * list. The block, hatch and selection-box readers ignore GeoType, so the caller decides which
 * method fits a message.
 */
using Newtonsoft.Json;
using DordaVel.TZ;
using NSGeo.Geometry;
using NSGeo.Runtime;
using NSSynchronize;
using System.Collections.Generic;

namespace DordaVel
{
    public static class Proto_To_NSObj
    {
        /// <summary>
        /// 解析基础几何CAD类型
        /// </summary>
        /// <param name="geoMessage">UI传递结构</param>
        /// <returns></returns>
        public static GeometryBase CadToNSGeo(NSGeoMessage geoMessage)
        {
            // Every branch returns null rather than throwing when the code is unknown or the
            // decoded object is not the expected type, since as yields null on a mismatch.
            switch ((NSEnumCadGeoType)geoMessage.GeoType)
            {
                case NSEnumCadGeoType.CADPOINT:
                    // GeoBuf is first parsed into a string dictionary, the form
                    // CommonObject.FromJSON takes, matching what ToJSON produced on the sending
                    // side.
                    return CommonObject.FromJSON(
                        JsonConvert.DeserializeObject<Dictionary<string, string>>(geoMessage.GeoBuf)) as Point;
                case NSEnumCadGeoType.SINGLE_LINE:
                case NSEnumCadGeoType.CIRCLE:
                case NSEnumCadGeoType.ARC_LINE:
                case NSEnumCadGeoType.PLINE:
                    return CommonObject.FromJSON(
                        JsonConvert.DeserializeObject<Dictionary<string, string>>(geoMessage.GeoBuf)) as Curve;
                case NSEnumCadGeoType.TEXT:
                // MTEXT is decoded the same way as TEXT.
                case NSEnumCadGeoType.MTEXT:
                    return CommonObject.FromJSON(
                        JsonConvert.DeserializeObject<Dictionary<string, string>>(geoMessage.GeoBuf)) as TextEntity;
                default:
                    return null;
            }

        }

        /// <summary>
        /// 解析天正建筑类型
        /// </summary>
        /// <param name="geoMessage"></param>
        /// <returns></returns>
        public static object TZCadToNSGeo(NSGeoMessage geoMessage)
        {
            switch ((NSEnumTZGeoType)geoMessage.GeoType)
            {
                case NSEnumTZGeoType.WALL:
                    // These are plain Json.NET decodes; unlike blocks and hatches, their curves
                    // are not rebuilt through CommonObject.FromJSON.
                    return JsonConvert.DeserializeObject<NSTZWall>(geoMessage.GeoBuf);
                case NSEnumTZGeoType.ROOM:
                    return JsonConvert.DeserializeObject<NSTZRoom>(geoMessage.GeoBuf);
                case NSEnumTZGeoType.DOOR:
                    return JsonConvert.DeserializeObject<NSTZDoor>(geoMessage.GeoBuf);
                case NSEnumTZGeoType.WINDOW:
                    return JsonConvert.DeserializeObject<NSTZWindow>(geoMessage.GeoBuf);
                default:
                    return null;
            }
        }

        /// <summary>
        /// 解析块类型
        /// </summary>
        /// <param name="currentProto"></param>
        /// <returns></returns>
        public static NSCadBlockRef GetCadBlockRef(NSGeoMessage currentProto)
        {
            // Goes through DeSerializeBlockReference, so curves in nested blocks at every depth
            // are rebuilt as well.
            return NSCadBlockRef.DeSerializeBlockReference(currentProto.GeoBuf);
        }

        /// <summary>
        /// 解析图案类型
        /// </summary>
        /// <param name="currentProto"></param>
        /// <returns></returns>
        public static NSCadHatch GetCadHatch(NSGeoMessage currentProto)
        {
            return NSCadHatch.DeSerializeNSCadHatch(currentProto.GeoBuf);

        }

        /// <summary>
        /// 解析选择框
        /// </summary>
        /// <param name="currentProto"></param>
        /// <returns></returns>
        public static NSCadSelectionBox GetSelectionBox(NSGeoMessage currentProto)
        {
            // The corners are taken straight from JSON with no rebuild step.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<NSCadSelectionBox>(currentProto.GeoBuf);
        }
    }
}
