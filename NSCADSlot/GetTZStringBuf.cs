/*
 * Converts one CAD object, looked up by ObjectId, into an NSGeoMessage for sending: the switch on
 * the object's runtime class name picks a branch for rooms, walls, openings, curtain walls or
 * text. Named values come from GetOPMProperties, which reads them from the Properties palette
 * data. Geometry taken from each object is moved with originTransform before use. Rooms, walls,
 * doors and windows are serialized to JSON under a HeaderTag value, while text is handed to
 * NSObj_To_Proto.NSText2Proto. GetObject relies on the caller having a transaction open, and any
 * class not listed yields null.
 */
using Autodesk.AutoCAD.DatabaseServices;
using DordaVel.TZ;
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Internal.PropertyInspector;
using Autodesk.AutoCAD.Runtime;
using NSGeo.Geometry;
using Newtonsoft.Json;
using DordaVel;
using NSSynchronize;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.ApplicationServices;

namespace NSCADSlot
{
    public class GetTZStringBuf
    {
        /// <summary>
        /// Each branch returns a message whose GeoBuf holds JSON and whose Layer and TextContent
        /// are empty, except the text branches, whose message is built by NSText2Proto. Null comes
        /// back for unknown classes and for a TDbText that has no AcDbText piece.
        /// </summary>
        public static NSGeoMessage GetTZObjBuf(ObjectId acObjId,Transform originTransform)
        {
            DBObject obj = acObjId.GetObject(OpenMode.ForRead);
            // The runtime class name, not the .NET type, tells the T-prefixed custom objects apart
            // from the plain AcDb ones.
            string TypeName = obj.GetRXClass().Name;
            switch (TypeName)
            {
                case "TDbSpace":
                    IDictionary<string, object> roomProperties = GetOPMProperties(acObjId);
                    // TryGetValue leaves roomName null when the key is absent, and the constructor
                    // call below calls ToString on it, so a room needs this property.
                    roomProperties.TryGetValue("房间名称", out object roomName);
                    roomProperties.TryGetValue("建筑面积",out object area);
                    var ent = obj as Entity;
                    DBObjectCollection roomPieces = new DBObjectCollection();
                    // Explode puts new in-memory objects into roomPieces and leaves the database
                    // unchanged. Only the polylines among them become room boundary curves; all
                    // are disposed once read.
                    ent.Explode(roomPieces);

                    List<NSGeo.Geometry.Curve> nscurves= new List<NSGeo.Geometry.Curve>();
                    using (roomPieces)
                    foreach (var item in roomPieces)
                    using (item)
                    {
                        switch (item.GetRXClass().Name)
                        {
                            case "AcDbPolyline":
                                // Each boundary is moved into the origin frame before it is
                                // collected, so the breps are built in that frame.
                                var plinecurve =  GetStringBuf.TransToNSCommonObj(item as Autodesk.AutoCAD.DatabaseServices.Polyline);
                                plinecurve.Transform(originTransform);
                                nscurves.Add(plinecurve);
                                break;
                            default:break;
                        }
                    }

                    // Breps are built from all collected boundaries together. When breps comes
                    // back null, the room is still sent, just without breps, and the same holds
                    // when no polylines were found.
                    Brep.Create(nscurves, out Brep[] breps);
                    NSTZRoom NSroom = new NSTZRoom(roomName.ToString());
                    if(breps!=null)
                        NSroom.SetRoomBreps(breps);

                    string json = JsonConvert.SerializeObject(NSroom);
                    return new NSGeoMessage() { GeoType = (byte)HeaderTag.HEADER_TZROOM, GeoBuf = json, Layer = "", TextContent = "" };
                case "TDbWall":
                    NSTZWall nstzWall = new NSTZWall();
                    var wallproperties = GetOPMProperties(acObjId);
                    var _tdbWall = obj as Autodesk.AutoCAD.DatabaseServices.Curve;
                    // Only the wall's end points are used, so the wall goes out as a straight
                    // segment between them.
                    LineCurve nscadWallCurve = new LineCurve(GetStringBuf.TransCadPoint(_tdbWall.StartPoint),GetStringBuf.TransCadPoint(_tdbWall.EndPoint));
                    nscadWallCurve.Transform(originTransform);
                    wallproperties.TryGetValue("墙体体积",out object vol);
                    wallproperties.TryGetValue("洞的体积", out object holevol);
                    wallproperties.TryGetValue("墙高", out object wallHeight);
                    wallproperties.TryGetValue("总宽", out object thickness);
                    wallproperties.TryGetValue("墙体材料", out object wallMaterial);
                    wallproperties.TryGetValue("左侧宽", out object leftWidth);
                    wallproperties.TryGetValue("右侧宽", out object rightWidth);
                    nstzWall.SetCurve(nscadWallCurve);
                    // vol must be present for ToString to work. TryParse yields 0 when the text is
                    // not a number: "12.5" gives 12.5, and "abc" gives 0.
                    double.TryParse(vol.ToString(), out double volume);
                    nstzWall.SetVolume(volume);
                    double.TryParse(holevol.ToString(), out double holevolume);
                    nstzWall.SetHoleVol(holevolume);
                    // Any exception from the material, including a missing value, is swallowed,
                    // and the wall is then sent without a material.
                    try
                    { 
                    nstzWall.SetWallMaterial(wallMaterial.ToString());
                    }
                    catch { }
                    // The unboxing casts here and below need each value present and boxed as a
                    // double. A missing key or an integer value throws.
                    nstzWall.SetHeight((double)wallHeight);

                    // Math.Round with 0 digits rounds halves to even: 240.5 becomes 240, and 241.5
                    // becomes 242.
                    nstzWall.SetThickness(Math.Round((double)thickness, 0));

                    nstzWall.RightWidth = (double)rightWidth;
                    nstzWall.LeftWidth = (double)leftWidth;

                    string wallJson = JsonConvert.SerializeObject(nstzWall);
                    return new NSGeoMessage() { GeoType = (byte)HeaderTag.HEADER_TZWALL, GeoBuf = wallJson, Layer = "", TextContent = "" };
                case "TDbOpening":
                    NSTZWindow nstzwindow = new NSTZWindow();
                    NSTZDoor nstzdoor=new NSTZDoor();
                    var windowproperties = GetOPMProperties(acObjId);
                    var _entity = obj as Entity;
                    // Bounds.Value throws when the entity has no extents. The opening is sent as
                    // the diagonal of its box, for example from (0,0,0) to (900,240,2100).
                    Extents3d bounds = _entity.Bounds.Value;
                    LineCurve windowCurve = new LineCurve(GetStringBuf.TransCadPoint(bounds.MinPoint),GetStringBuf.TransCadPoint(bounds.MaxPoint));
                    windowCurve.Transform(originTransform);
                    windowproperties.TryGetValue("类别", out object otype);
                    windowproperties.TryGetValue("窗台高", out object windowHead);
                    windowproperties.TryGetValue("门槛高", out object doorHead);
                    windowproperties.TryGetValue("洞口面积", out object windowArea);
                    windowproperties.TryGetValue("洞口周长", out object wPerimeter);
                    windowproperties.TryGetValue("高度", out object wHeight);
                    windowproperties.TryGetValue("厚度", out object wThickness);
                    windowproperties.TryGetValue("底高", out object wBottomHeight);
                    // The category text decides door or window: a value ending in "门" becomes a
                    // door, and every other value, empty included, becomes a window.
                    if (otype.ToString().EndsWith("门"))
                    {
                        nstzdoor.DoorCurve = windowCurve;
                        nstzdoor.DoorType = otype.ToString();
                        // Every property read is copied as text into the user strings. Keys are
                        // already unique and values are non-null, because GetOPMProperties drops
                        // duplicates and nulls.
                        var dict = windowproperties.ToDictionary(
                                x => x.Key,
                                x => x.Value.ToString()
                            );
                        nstzdoor.SetUserStringsDic(dict);
                        string doorJson = JsonConvert.SerializeObject(nstzdoor);
                        return new NSGeoMessage() { GeoType = (byte)HeaderTag.HEADER_TZDOOR, GeoBuf = doorJson, Layer = "", TextContent = "" };
                    }
                    else
                    {
                        nstzwindow.WindowCurve = windowCurve;
                        nstzwindow.WindowType = otype.ToString();
                        var dict = windowproperties.ToDictionary(
                                x => x.Key,
                                x => x.Value.ToString()
                            );
                        nstzwindow.SetUserStringsDic(dict);
                        string windowJson = JsonConvert.SerializeObject(nstzwindow);
                        return new NSGeoMessage() { GeoType = (byte)HeaderTag.HEADER_TZWINDOW, GeoBuf = windowJson, Layer = "", TextContent = "" };
                    }

                case "TDbCurtainWall":
                    // Curtain walls reuse NSTZWall and the wall header tag. Their material is
                    // always set to "玻璃幕" whatever the property says, and volume and thickness are
                    // left unset.
                    NSTZWall curtainwall = new NSTZWall();
                    var Properties = GetOPMProperties(acObjId);
                    var _curtainWall = obj as Autodesk.AutoCAD.DatabaseServices.Curve;
                    LineCurve nscadcurtainWallCurve = new LineCurve(GetStringBuf.TransCadPoint(_curtainWall.StartPoint), GetStringBuf.TransCadPoint(_curtainWall.EndPoint));
                    nscadcurtainWallCurve.Transform(originTransform);
                    Properties.TryGetValue("墙高", out object Height);
                    Properties.TryGetValue("墙体材料", out object Material);
                    Properties.TryGetValue("左侧宽", out object LeftWidth);
                    Properties.TryGetValue("右侧宽", out object RightWidth);
                    curtainwall.SetCurve(nscadcurtainWallCurve);
                    curtainwall.SetWallMaterial("玻璃幕");
                    // As for ordinary walls, these casts need double values to be present.
                    curtainwall.SetHeight((double)Height);

                    curtainwall.RightWidth = (double)RightWidth;
                    curtainwall.LeftWidth = (double)LeftWidth;

                    string curtainJson = JsonConvert.SerializeObject(curtainwall);
                    return new NSGeoMessage() { GeoType = (byte)HeaderTag.HEADER_TZWALL, GeoBuf = curtainJson, Layer = "", TextContent = "" };
                case "AcDbMText":
                    var mText = obj as MText;
                    var mTextEntity = GetStringBuf.TransToNSCommonObj(mText);
                    mTextEntity.Transform(originTransform);
                    return NSObj_To_Proto.NSText2Proto(mTextEntity);
                case "AcDbText":
                    var dbText = obj as DBText;
                    var dbTextEntity = GetStringBuf.TransToNSCommonObj(dbText);
                    dbTextEntity.Transform(originTransform);
                    return NSObj_To_Proto.NSText2Proto(dbTextEntity);
                case "TDbText":
                    // A TDbText is exploded into pieces so that a plain DBText can be taken from
                    // them.
                    var tzText = obj as Entity;
                    DBObjectCollection textBox = new DBObjectCollection();
                    // Only the first AcDbText found in the exploded pieces is sent; the pieces are
                    // disposed.
                    tzText.Explode(textBox);
                    using (textBox)
                    foreach (var item in textBox)
                    using (item)
                    {
                        switch (item.GetRXClass().Name)
                        {
                            case "AcDbText":
                                var tzTextEntity = GetStringBuf.TransToNSCommonObj(item as DBText);
                                tzTextEntity.Transform(originTransform);
                                // Returning from inside the loop still runs the using blocks, so
                                // this piece and the collection are disposed.
                                return NSObj_To_Proto.NSText2Proto(tzTextEntity);
                            default: break;
                        }
                    }
                    // Reached only when none of the exploded pieces is an AcDbText.
                    return null;
                default:return null;
            }
        }

        /// <summary>
        /// Builds a name-to-value map from the first category of the object's palette properties.
        /// Four names are skipped, nulls are dropped, and a repeated name keeps its first value. An
        /// object with no properties gives an empty dictionary.
        /// </summary>
        public static IDictionary<string, object> GetOPMProperties(ObjectId id)
        {
            // 创建一个字典用于存储属性名与其对应的值
            Dictionary<string, object> properties = new Dictionary<string, object>();

            // 获取对象的属性集合
            CollectionVector collection = ObjectPropertyManagerProperties.GetProperties(id, false, false);

            // 遍历属性集合
            if (collection != null && collection.Count() > 0)
            {
                // Only the first category is read, and properties in any later category are not
                // returned.
                var category = collection.Item(0) as CategoryCollectable;
                if (category != null)
                {
                    var prope = category.Properties;
                    for (int n = 0; n < prope.Count(); n++)
                    {
                        var propertyItem = prope.Item(n) as PropertyCollectable;
                        if (propertyItem == null)
                            continue;
                        string propertyName = propertyItem.Name;
                        object propertyVal = null;

                        // These names are skipped before any value is fetched.
                        if (propertyName == "窗台板延伸" || propertyName == "凸窗样式" || propertyName == "行高" || propertyName == "列号")
                            continue;

                        // 尝试获取属性的值
                        IntPtr idisp = ObjectPropertyManagerPropertyUtility.GetIUnknownFromObjectId(id);
                        // A zero pointer leaves propertyVal null, so that property is left out.
                        // Each pointer fetched per property is released right after GetValue.
                        if (idisp != System.IntPtr.Zero)
                        {
                            propertyItem.GetValue(idisp, ref propertyVal);
                            System.Runtime
                               .InteropServices
                               .Marshal
                               .Release(idisp);
                        }

                        // The first value wins when a name repeats.
                        if (!properties.ContainsKey(propertyName) && propertyVal != null)
                        {
                            properties[propertyName] = propertyVal;
                        }
                    }
                }
            }
            return properties;
        }
    }
}
