/*
 * Carries a wall's shape curve, volume, hole volume, height, thickness, material, and left and
 * right widths for JSON transfer, with Json.NET writing the private fields through their
 * JsonProperty keys. Each private value has a matching setter and getter. Nothing here derives one
 * value from another, so volume and hole volume are whatever the caller set.
 */
using Newtonsoft.Json;
using NSGeo.Geometry;
using System;

namespace DordaVel.TZ
{
    /// <summary>
    /// Creates a NSTZWall object with the given inputs and fields.
    /// </summary>
    [Serializable]
    [JsonObject]
    public class NSTZWall : CustomClassWithUsersStrings
    {
        /// <summary>
        /// The empty constructor leaves the curve and material null and every number zero until the
        /// setters run or JSON fills them.
        /// </summary>
        public NSTZWall()
        {
        }
        [JsonProperty("Curve")]
        private Curve ShapeCurve;
        [JsonProperty("Volume")]
        private double Volume;
        [JsonProperty("Height")]
        private double Height;
        [JsonProperty("Thickness")]
        private double Thickness;
        [JsonProperty("HoleVolume")]
        private double HoleVolume;
        [JsonProperty("WallMaterial")]
        private string WallMaterial;

        /// <summary>
        /// The two widths are public properties with no link to Thickness.
        /// </summary>
        [JsonProperty("LeftWidth")]
        public double LeftWidth { get; set; }

        [JsonProperty("RightWidth")]
        public double RightWidth { get; set; }

        public void SetCurve(Curve curve)
        {
            // The curve is kept by reference, and TZCadToNSGeo does not rebuild it after reading
            // JSON.
            ShapeCurve = curve;
        }

        public void SetVolume(double volume)
        {
            Volume = volume;
        }

        public void SetHoleVol(double holeVolume)
        {
            HoleVolume = holeVolume;
        }

        public void SetWallMaterial(string wallMaterial)
        {
            WallMaterial = wallMaterial;
        }

        public void SetHeight(double h)
        {
            Height = h;
        }

        public void SetThickness(double b)
        {
            Thickness = b;
        }

        public Curve GetCurve()
        {
            return ShapeCurve;
        }

        public double GetVolume()
        {
            return Volume;
        }

        public double GetHeight()
        {
            return Height;
        }

        public double GetHoleVol()
        {
            return HoleVolume;
        }

        public string GetWallMaterial()
        {
            return WallMaterial;
        }
        public double GetThickness()
        {
            return Thickness;
        }
    }
}
