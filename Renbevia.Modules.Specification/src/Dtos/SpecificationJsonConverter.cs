/*
 * Converts specification rules and their transfer objects to and from JSON that carries a "$type"
 * tag. Writing serializes the value to a JObject and adds the tag for its exact runtime type.
 * Reading loads the token, returns null for JSON null and requires the tag. It then picks the
 * listed type whose tag matches and which is the requested type or one of its subclasses.
 * CanConvert accepts a requested type when any listed type is that type or derives from it, so
 * base types are routed here too.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Renbevia.Modules.Specification.Dtos;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Renbevia.Modules.Specification.Dtos
{
    public class SpecificationJsonConverter : JsonConverter
    {
        private const string TYPE_FIELD = "$type";

        public override bool CanConvert(Type typeToConvert)
        {
            return SupportedTypes
                .Any(t => t.Type == typeToConvert || t.Type.IsSubclassOf(typeToConvert));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            string typeName;
            // The whole value is buffered so its tag can be read before the target type is chosen.
            JToken jToken = JToken.Load(reader);
            
            // A JSON null yields null instead of the missing-tag error.
            if (jToken is JValue { Type: JTokenType.Null })
            {
                return null;
            }

            if (jToken is JObject jObject)
            {
                if (jObject[TYPE_FIELD] == null)
                {
                    throw new Exception("Missing discriminator field '$type'");
                }

                typeName = jObject[TYPE_FIELD].Value<string>();

                // Each tag appears twice, once for a rule and once for its transfer object, so the
                // requested type (a base or a listed type itself) picks between them. First throws if
                // no listed type matches.
                var type = SupportedTypes.First(t => t.Tag == typeName && (t.Type == objectType || t.Type.IsSubclassOf(objectType)));
                // The chosen concrete type is deserialized from the token's text with
                // JsonConvert's own settings, not through the serializer passed in.
                return JsonConvert.DeserializeObject(jToken.ToString(), type.Type);
            }
            else
            {
                throw new InvalidOperationException("Cannot read json. JToken = " + jToken);
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            JObject jo = JObject.FromObject(value);
            // Only exactly listed runtime types can be written; any other type makes First throw
            // InvalidOperationException.
            var type = SupportedTypes.First(t => t.Type == value.GetType());
            // Set after FromObject, so it replaces any "$type" property the object already
            // produced.
            jo[TYPE_FIELD] = type.Tag;
            jo.WriteTo(writer);
        }

        /// <summary>
        /// A rule and its transfer object share one tag, so both write the same "$type" value.
        /// </summary>
        private static readonly List<(string Tag, Type Type)> SupportedTypes = new()
        {
            ("ComparisonSpecification", typeof(ComparisonSpecification)),
            ("BooleanSpecification", typeof(BooleanSpecification)),
            ("TrueSpecification", typeof(TrueSpecification)),
            ("FalseSpecification", typeof(FalseSpecification)),
            ("ComparisonSpecification", typeof(ComparisonSpecificationDto)),
            ("BooleanSpecification", typeof(BooleanSpecificationDto)),
            ("TrueSpecification", typeof(TrueSpecificationDto)),
            ("FalseSpecification", typeof(FalseSpecificationDto))
        };
    }
}
