/*
 * Reads and writes a ReferencedBrep as a JSON object whose only property is ID, which carries the
 * GUID; no brep geometry is written.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace AutoPlanning.JConverter
{
    public class RefBrepConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(ReferencedBrep);
        }

        public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
        {
          var jObject = JObject.Load(reader);
          // A missing ID property throws, and a value that is not a GUID string makes Guid.Parse
          // throw.
          var idToken = jObject["ID"];
            if (idToken == null)
                throw new NotImplementedException();
            else
                return new ReferencedBrep(Guid.Parse(idToken.Value<string>()));
        }

        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
        {
            if (value == null)
                throw new NotImplementedException();
            ReferencedBrep refGuid = (ReferencedBrep)value;

            writer.WriteStartObject();
            writer.WritePropertyName("ID");
            // The serializer writes the GUID, so its settings decide the text form, and ReadJson
            // reads it back as a string.
            serializer.Serialize(writer, refGuid.ID);
            writer.WriteEndObject();
        }
    }
}
