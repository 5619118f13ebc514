/*
 * Serializes a Rhino Plane to JSON as an object with Origin, XAxis, YAxis and ZAxis members, and
 * rebuilds a Plane from that object. The Polyline converter beside it accepts only the Polyline
 * type, and throws NotSupportedException on both read and write. Both converters are picked
 * through CanConvert, which matches the exact type only.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rhino.Geometry;
using System;

namespace AutoPlanning.JConverter
{
    internal class PlaneConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            // 判断是否可以转换
            return objectType == typeof(Plane);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // 从JSON中读取点
            JObject jsonPlane = JObject.Load(reader);
            JToken Origin = jsonPlane["Origin"];
            JToken xAxis = jsonPlane["XAxis"];
            JToken yAxis = jsonPlane["YAxis"];
            JToken zAxis = jsonPlane["ZAxis"];

            // All four members must be present, ZAxis included, even though the plane is rebuilt
            // from origin, X and Y only. A missing member raises JsonSerializationException.
            if (Origin == null || xAxis == null || yAxis == null || zAxis == null)
                throw new JsonSerializationException();

            // Each part was written as an object by WriteJson and is read back the same way.
            Point3d origin = Origin.ToObject<Point3d>(serializer);
            Vector3d x = xAxis.ToObject<Vector3d>(serializer);
            Vector3d y = yAxis.ToObject<Vector3d>(serializer);
            // The stored ZAxis is read only for the presence check above; the Z axis of the result
            // comes from the Plane constructor.
            return new Plane(origin, x, y);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // The value is unboxed to Plane next, so null is rejected here with
            // ArgumentNullException rather than a NullReferenceException from the cast.
            if (value == null) throw new ArgumentNullException(nameof(value));

            Plane pVal = (Plane)value;
            writer.WriteStartObject();

            // Each part goes through the serializer instead of being written by hand, so the
            // settings and converters it holds for Point3d and Vector3d decide the nested shape.
            writer.WritePropertyName("Origin"); serializer.Serialize(writer, pVal.Origin);
            writer.WritePropertyName("XAxis"); serializer.Serialize(writer, pVal.XAxis);
            writer.WritePropertyName("YAxis"); serializer.Serialize(writer, pVal.YAxis);
            writer.WritePropertyName("ZAxis"); serializer.Serialize(writer, pVal.ZAxis);

            writer.WriteEndObject();
        }
    }

    internal class PolylineConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Polyline);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
