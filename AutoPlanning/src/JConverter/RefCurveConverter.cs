/*
 * Converts a ReferencedCurve to and from a JSON object holding just its ID, so only the GUID
 * reference is stored.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rhino.Geometry;
using System;

namespace AutoPlanning.JConverter
{
    public class RefCurveConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(ReferencedCurve);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jObject = JObject.Load(reader);
            // Reading needs the ID key and a parseable GUID; input that lacks either one throws.
            var idToken = jObject["ID"];
            if (idToken == null)
                throw new NotImplementedException();
            else
                return new ReferencedCurve(Guid.Parse(idToken.Value<string>()));
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Writing null throws instead of producing JSON null, and any other value must be a
            // ReferencedCurve or the cast fails.
            if (value == null)
                throw new NotImplementedException();

            writer.WriteStartObject();
            writer.WritePropertyName("ID");
            serializer.Serialize(writer, ((ReferencedCurve)value).ID);
            writer.WriteEndObject();
        }
    }
}
