// Stand-in for NSGeo's common object, geometry base and serialization options
// (NSGeo.Runtime, NSGeo.Geometry, NSGeo.FileIO, NSGeo.DocObjects).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using NSGeo.Geometry;

namespace NSGeo.FileIO
{
    /// <summary>
    /// ToDictionary walks the public and private instance fields of the concrete class and of each
    /// base class up to object. FromJSON resolves the stored type name in this assembly and creates
    /// the object without running any constructor or field initializer. It then sets each field
    /// that has a key. GeometryBase keeps user strings in a sorted list, so GetUserStrings returns
    /// them in key order. Rotate builds a rotation matrix and hands it to the subclass's Transform.
    /// </summary>
    public class SerializationOptions
    {
    }
}

namespace NSGeo.DocObjects
{
    public enum TextHorizontalAlignment
    {
        Left,
        Middle,
        Right,
    }

    public enum TextVerticalAlignment
    {
        Top,
        Middle,
        Bottom,
        Baseline,
    }
}

namespace NSGeo.Runtime
{
    /// <summary>
    /// Written as a JSON object whose values are strings: "type" names the concrete class, and
    /// every other key holds one field's JSON. Json.NET writes and reads these objects in the same
    /// form wherever they stand.
    /// </summary>
    [Serializable]
    [JsonConverter(typeof(CommonObjectConverter))]
    public abstract class CommonObject
    {
        public string ToJSON(FileIO.SerializationOptions options)
        {
            return JsonConvert.SerializeObject(ToDictionary());
        }

        public static CommonObject FromJSON(Dictionary<string, string> json)
        {
            Type type = typeof(CommonObject).Assembly.GetType(json["type"], true);
            var commonObject = (CommonObject)FormatterServices.GetUninitializedObject(type);
            foreach (FieldInfo field in Fields(type))
            {
                if (json.TryGetValue(field.Name, out string value))
                    field.SetValue(commonObject, JsonConvert.DeserializeObject(value, field.FieldType));
            }
            return commonObject;
        }

        internal Dictionary<string, string> ToDictionary()
        {
            var json = new Dictionary<string, string> { ["type"] = GetType().FullName };
            foreach (FieldInfo field in Fields(GetType()))
                json[field.Name] = JsonConvert.SerializeObject(field.GetValue(this));
            return json;
        }

        private static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (; type != typeof(object); type = type.BaseType)
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return field;
        }
    }

    internal class CommonObjectConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => typeof(CommonObject).IsAssignableFrom(objectType);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, ((CommonObject)value).ToDictionary());
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;
            return CommonObject.FromJSON(serializer.Deserialize<Dictionary<string, string>>(reader));
        }
    }
}

namespace NSGeo.Geometry
{
    [Serializable]
    public abstract class GeometryBase : Runtime.CommonObject
    {
        private SortedList<string, string> userStrings = new SortedList<string, string>();

        public bool SetUserString(string key, string value)
        {
            userStrings[key] = value;
            return true;
        }

        public string GetUserString(string key)
        {
            userStrings.TryGetValue(key, out string value);
            return value;
        }

        public NameValueCollection GetUserStrings()
        {
            var strings = new NameValueCollection();
            foreach (var pair in userStrings)
                strings.Add(pair.Key, pair.Value);
            return strings;
        }

        public abstract bool Transform(Transform xform);

        public bool Rotate(double angleRadians, Vector3d rotationAxis, Point3d rotationCenter)
        {
            return Transform(Geometry.Transform.Rotation(angleRadians, rotationAxis, rotationCenter));
        }
    }

    [Serializable]
    public class Point : GeometryBase
    {
        public Point(Point3d location)
        {
            Location = location;
        }

        public Point3d Location;

        public override bool Transform(Transform xform)
        {
            Location.Transform(xform);
            return true;
        }
    }

    [Serializable]
    public class TextEntity : GeometryBase
    {
        public Plane Plane;
        public string PlainText;
        public double TextHeight;
        public DocObjects.TextHorizontalAlignment TextHorizontalAlignment;
        public DocObjects.TextVerticalAlignment TextVerticalAlignment;

        /// <summary>
        /// The angle of the text's X axis in its plane's XY, as a rotation about the normal gave it.
        /// </summary>
        public double TextRotationRadians => Math.Atan2(Plane.XAxis.Y, Plane.XAxis.X);

        public override bool Transform(Transform xform)
        {
            Plane.Transform(xform);
            return true;
        }
    }
}
