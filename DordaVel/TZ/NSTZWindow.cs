using Newtonsoft.Json;
using NSGeo.Geometry;
using System;

namespace DordaVel.TZ
{
    /// <summary>
    /// Creates a NSTZWindow object with the given inputs and fields.
    /// </summary>
    [Serializable]
    [JsonObject]
    public class NSTZWindow : CustomClassWithUsersStrings
    {
        /// <summary>
        /// WindowType has no default, so it is null when the JSON omits it, unlike DoorType.
        /// </summary>
        [JsonProperty("WindowType")]
        public string WindowType { get; set; }
        [JsonProperty("WindowCurve")]
        public Curve WindowCurve { get; set; }
    }
}
