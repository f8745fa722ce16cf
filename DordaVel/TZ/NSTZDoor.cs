using Newtonsoft.Json;
using NSGeo.Geometry;
using System;

namespace DordaVel.TZ
{
    /// <summary>
    /// Creates a NSTZDoor object with the given inputs and fields.
    /// </summary>
    [Serializable]
    [JsonObject]
    public class NSTZDoor : CustomClassWithUsersStrings
    {
        /// <summary>
        /// An empty default keeps DoorType non-null when the JSON omits it.
        /// </summary>
        [JsonProperty("DoorType")]
        public string DoorType { get; set; } = string.Empty;
        [JsonProperty("DoorCurve")]
        public Curve DoorCurve { get; set; }
    }
}
