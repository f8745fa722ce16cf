/*
 * Describes a hatch by its boundary curves, pattern type, scale and angle, and keeps Breps built
 * from those curves. Setting or transforming the boundary rebuilds the Breps. Reading JSON
 * restores the stored Breps as they are and only rebuilds the boundary curves through NSGeo's own
 * JSON.
 */
using Newtonsoft.Json;
using NSGeo.FileIO;
using NSGeo.Geometry;
using NSGeo.Runtime;
using System;
using System.Collections.Generic;

namespace DordaVel
{
    /// <summary>
    /// Creates a NSCadHatch object with the given inputs and fields.
    /// </summary>
    [Serializable]
    [JsonObject]
    public class NSCadHatch : CustomClassWithUsersStrings
    {
        /// <summary>
        /// Breps with one or multiple holes in some cases
        /// </summary>
        [JsonProperty("Breps")]
        public Brep[] Breps { get; private set; } 

        [JsonProperty("HatchEdges")]
        List<Curve> HatchEdge { get; set; } = new List<Curve>();  //可以是多段线，也可以是曲线，需要用CurveJoinUtil判断是否为封闭图形
        [JsonProperty("HatchType")]
        public string HatchType { get; set; }
        [JsonProperty("Scale")]
        public double Scale { get; set; }
        [JsonProperty("Angle")]
        public double Angle { get; set; }

        public void SetHatchLoopCurve(List<Curve> curves)
        {
            // The list is kept by reference, so later edits to it leave Breps stale until
            // Transform or another set call.
            HatchEdge = curves;
            CreateHatchBrep();
        }

        public List<Curve> GetHatchLoopCurves()
        {
            return HatchEdge;
        }

        /// <summary>
        /// Perform transformation
        /// </summary>
        /// <param name="transform"></param>
        public void Transform(NSGeo.Geometry.Transform transform)
        {
            if (HatchEdge != null)
            {
                foreach (var curve in HatchEdge)
                {
                    // Curves are transformed in place; the Breps are then rebuilt from the moved
                    // curves rather than transformed themselves.
                    curve.Transform(transform);
                }
            }

            CreateHatchBrep();
        }

        /// <summary>
        /// 根据边界曲线创建Brep
        /// </summary>

        void CreateHatchBrep()
        {
            // The diagnostic output of Brep.Create is discarded.
            Breps = Brep.Create(HatchEdge, out var debugInfo, 1, false);
        }

        /// <summary>
        /// 反序列化，需要重新建立引用
        /// </summary>
        /// <param name="geoBuf"></param>
        /// <returns></returns>
        public static NSCadHatch DeSerializeNSCadHatch(string geoBuf)
        {
            var hatch = JsonConvert.DeserializeObject<NSCadHatch>(geoBuf);

            // Breps keep the values read from JSON; they are not rebuilt from the refreshed edges.
            DeserializeInnerCurves(ref hatch);
            return hatch;
        }

        private static void DeserializeInnerCurves(ref NSCadHatch hatch)
        {
            for (int i = 0; i < hatch.HatchEdge.Count; i++)
            {
                var duplicate = CommonObject
                    .FromJSON(JsonConvert.DeserializeObject<Dictionary<string, string>>(hatch.HatchEdge[i].ToJSON(new SerializationOptions())));
                hatch.HatchEdge[i] = duplicate as Curve;
            }
        }

        /// <summary>
        /// Parameterless constructor for Json.NET. A hatch built this way has an empty boundary and
        /// null Breps until SetHatchLoopCurve runs.
        /// </summary>
        public NSCadHatch() { }
    }
}
