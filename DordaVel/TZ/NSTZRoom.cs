/*
 * Holds a room's name and its Brep array; Json.NET writes the private fields under the RoomName
 * and RoomBrep keys.
 */
using Newtonsoft.Json;
using NSGeo.Geometry;
using System;

namespace DordaVel.TZ
{
    /// <summary>
    /// Creates a NSTZRoom object with the given inputs and fields.
    /// </summary>
    [Serializable]
    [JsonObject]
    public class NSTZRoom : CustomClassWithUsersStrings
    {
        public NSTZRoom(string roomName)
        {
            this.roomName = roomName;
        }


        public void SetRoomBreps(Brep[] breps)
        {
            // The array is stored by reference, not copied, so later edits to it change the room.
            this.roomBreps = breps;
        }

        public string RoomName()
        {
            return roomName;
        }

        public Brep[] GetRoomBreps()
        {
            return roomBreps;
        }


        [JsonProperty("RoomName")]
        string roomName;
        [JsonProperty("RoomBrep")]
        Brep[] roomBreps;
    }
}
