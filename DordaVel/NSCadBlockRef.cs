/*
 * Holds a CAD block reference: a name, an insertion point, a rotation, its own points, texts,
 * curves and hatches, child blocks that can nest to any depth, and the inherited user strings. The
 * class can be written in two ways, and the two use different key names. Json.NET writes it
 * through the JsonProperty fields; binary serialization writes it through GetObjectData and the
 * protected constructor. Both read paths pass every inner curve through NSGeo's own JSON and
 * CommonObject.FromJSON, which replaces each one with a freshly built object.
 * DeSerializeBlockReference extends this to every nested block.
 */
using Newtonsoft.Json;
using NSGeo.FileIO;
using NSGeo.Geometry;
using NSGeo.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace DordaVel
{
    /// <summary>
    /// Creates a NSCadBlockRef object with the given inputs and fields.
    /// </summary>
    [Serializable]
    [JsonObject]
    public class NSCadBlockRef : CustomClassWithUsersStrings, ISerializable
    {
        /// <summary>
        /// Starts every list empty rather than null and the position at the origin, so the add and
        /// delete methods work on a new block. Json.NET also uses this constructor when reading
        /// JSON and then fills the fields from their JsonProperty keys.
        /// </summary>
        [JsonConstructor]
        public NSCadBlockRef(string name)
        {
            BlockName = name;
            Position = new Point3d(0, 0, 0);
            InnerPts = new List<Point>();
            InnerTexts = new List<TextEntity>();
            InnerCurves = new List<Curve>();
            NestedBlocks = new List<NSCadBlockRef>();
            InnerHatches = new List<NSCadHatch>();
            UserStrings = new Dictionary<string, string>();
        }

        #region Add Interior blocks

        /// <summary>
        /// Adds an item to the block.
        /// </summary>
        /// <param name="pt"></param>
        public void AddToBlock(Point pt)
        {
            // The lists accept duplicates, so adding the same point twice stores it twice.
            InnerPts.Add(pt);
        }

        public void DeleteFromBlock(Point pt)
        {
            // List.Remove drops only the first match and does nothing when the item is absent; its
            // result is discarded.
            InnerPts.Remove(pt);
        }

        public void AddToBlock(NSCadHatch hatch)
        {
            InnerHatches.Add(hatch);
        }

        public void DeleteFromBlock(NSCadHatch hatch)
        {
            InnerHatches.Remove(hatch);
        }

        /// <summary>
        /// Adds an item to the block.
        /// </summary>
        /// <param name="text"></param>
        public void AddToBlock(TextEntity text)
        {
            InnerTexts.Add(text);
        }

        public void DeleteFromBlock(TextEntity text)
        {
            InnerTexts.Remove(text);
        }

        public void AddToBlock(Curve obj)
        {
            InnerCurves.Add(obj);
        }

        /// <summary>
        /// Removes an item from the block.
        /// </summary>
        /// <param name="obj"></param>
        public void DeleteFromBlock(Curve obj)
        {
            InnerCurves.Remove(obj);
        }

        #endregion

        #region Add nested block

        /// <summary>
        /// Adds a nested block to the block.
        /// </summary>
        /// <param name="block"></param>
        public void AddNestedBlock(NSCadBlockRef block)
        {
            // The child is held by reference, so later edits to it show through this block.
            NestedBlocks.Add(block);
        }

        public void DeleteNestedBlock(NSCadBlockRef block)
        {
            NestedBlocks.Remove(block);
        }

        #endregion

        #region SetMethod

        public void SetBlockName(string name)
        {
            BlockName = name;
        }

        public void SetBlockLocation(Point3d location)
        {
            Position = location;
        }

        #endregion

        #region GetMethod

        public string GetBlockName()
        {
            return BlockName;
        }
        public Point3d GetBlockPosition()
        {
            return Position;
        }

        public List<Point> GetInnerPoints()
        {
            // Each getter returns the live list, so a caller's edits change the block itself.
            return InnerPts;
        }
        public List<TextEntity> GetInnerText()
        {
            return InnerTexts;
        }
        public List<Curve> GetInnerCurves()
        {
            return InnerCurves;
        }

        public List<NSCadHatch> GetInnerHatches()
        {
            return InnerHatches;
        }

        public List<NSCadBlockRef> GetNestedBlocks()
        {
            return NestedBlocks;
        }
        #endregion

        #region Serialize

        [JsonProperty("BlockName")]
        string BlockName;
        [JsonProperty("Position")]
        Point3d Position;
        /// <summary>
        /// The JSON keys differ from the binary ones, for example NestedBlocked here against
        /// NestedBlocks in GetObjectData, and InnerPoint against InnerPts. The two formats
        /// therefore cannot read each other's keys, and stored JSON depends on these exact names.
        /// </summary>
        [JsonProperty("NestedBlocked")]
        List<NSCadBlockRef> NestedBlocks;  //可以嵌套Block无限层级
        [JsonProperty("InnerCurves")]
        List<Curve> InnerCurves;        //最内层元素都封装在一起
        [JsonProperty("InnerPoint")]
        List<Point> InnerPts;        //最内层元素都封装在一起
        [JsonProperty("InnerText")]
        List<TextEntity> InnerTexts;
        [JsonProperty("InnerHatch")]
        List<NSCadHatch> InnerHatches;         //最内层图案都封装在一起
        /// <summary>
        /// Rotation is only stored and serialized; nothing in this class applies it to the inner
        /// geometry.
        /// </summary>
        [JsonProperty("Rotation")]
        public double Rotation { get; set; }

        /// <summary>
        /// Each key written here must match the one the protected constructor reads back.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("BlockName", BlockName);
            info.AddValue("Position", Position);
            info.AddValue("InnerPts", InnerPts);
            info.AddValue("InnerTexts", InnerTexts);
            info.AddValue("InnerCurves", InnerCurves);
            info.AddValue("NestedBlocks", NestedBlocks);
            info.AddValue("InnerHatches", InnerHatches);
            info.AddValue("UserStrings", UserStrings);
            info.AddValue("Rotation", Rotation);
        }

        protected NSCadBlockRef(SerializationInfo info, StreamingContext context)
        {
            BlockName = (string)info.GetValue("BlockName", typeof(string));
            Position = (Point3d)info.GetValue("Position", typeof(Point3d));
            InnerPts = (List<Point>)info.GetValue("InnerPts", typeof(List<Point>));
            InnerTexts = (List<TextEntity>)info.GetValue("InnerTexts", typeof(List<TextEntity>));
            InnerCurves = (List<Curve>)info.GetValue("InnerCurves", typeof(List<Curve>));
            NestedBlocks = (List<NSCadBlockRef>)info.GetValue("NestedBlocks", typeof(List<NSCadBlockRef>));
            InnerHatches = (List<NSCadHatch>)info.GetValue("InnerHatches", typeof(List<NSCadHatch>));
            UserStrings = (Dictionary<string, string>)info.GetValue("UserStrings", typeof(Dictionary<string, string>));
            // SerializationInfo lookups throw when a key is absent, so data saved without any of
            // these nine keys cannot be read.
            Rotation = info.GetDouble("Rotation");

            // Each curve is written to NSGeo JSON and rebuilt with CommonObject.FromJSON,
            // replacing the deserialized instance. The as cast stores null if the rebuilt object
            // is not a Curve.
            for (int i = 0; i < InnerCurves.Count; i++)
            {
                var duplicate = CommonObject
                    .FromJSON(JsonConvert.DeserializeObject<Dictionary<string, string>>(InnerCurves[i].ToJSON(new SerializationOptions())));
                InnerCurves[i] = duplicate as Curve;
            }
        }

        /// <summary>
        /// 反序列化，需要重新建立引用
        /// </summary>
        /// <param name="geoBuf"></param>
        /// <returns></returns>
        public static NSCadBlockRef DeSerializeBlockReference(string geoBuf)
        {
            var block = JsonConvert.DeserializeObject<NSCadBlockRef>(geoBuf);
            // ToList copies the child list, so queuing grandchildren below never changes the
            // root's own NestedBlocks.
            var nestedBlocks = block.NestedBlocks?.ToList();

            // Nested blocks are rebuilt at every depth: each one's own nested blocks are queued
            // behind the list's end.
            if (nestedBlocks != null)
            {
                // Count is read on every pass, so appended blocks are visited too. With children
                // [A, B] and A holding C, the list grows to [A, B, C] and is walked in that order.
                for (int i = 0; i < nestedBlocks.Count; i++)
                {
                    var nestedBlock = nestedBlocks[i];
                    DeserializeInnerCurves(ref nestedBlock);
                    // The helper changes the block's list in place, so this write-back stores the
                    // same object into the copied list.
                    nestedBlocks[i] = nestedBlock;
                    if (nestedBlock.NestedBlocks != null) nestedBlocks.AddRange(nestedBlock.NestedBlocks);
                }
            }

            DeserializeInnerCurves(ref block);
            return block;
        }

        private static void DeserializeInnerCurves(ref NSCadBlockRef block)
        {
            // Runs the same curve round trip as the serialization constructor, but only on one
            // block's own curves; the caller handles nesting.
            for (int i = 0; i < block.InnerCurves.Count; i++)
            {
                var duplicate = CommonObject
                    .FromJSON(JsonConvert.DeserializeObject<Dictionary<string, string>>(block.InnerCurves[i].ToJSON(new SerializationOptions())));
                block.InnerCurves[i] = duplicate as Curve;
            }
        }

        #endregion

    }
}
