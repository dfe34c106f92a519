/*
 * Json.NET converter for resource-to-problem dictionaries, applied by attribute on the Problems
 * properties. Reading turns each JSON property name into a Resource through its string constructor
 * and each value into a problem list. Writing hands the dictionary back to the serializer, so the
 * keys come out through Resource.ToString.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using RalmeNex.Reporting.Data.Elements;
using Newtonsoft.Json.Linq;

namespace RalmeNex.Reporting.Data {
    public class ResourceDictionaryConverter : JsonConverter {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
            // Loads the whole object first; a property name that fails Resource parsing aborts the
            // read.
            List<JProperty> jsonObjs = JObject.Load(reader).Properties().ToList();
            Dictionary<Resource, List<Problem>> target = new Dictionary<Resource, List<Problem>>();

            Dictionary<string, PropertyInfo> map = objectType.GetProperties().ToDictionary(pi => pi.Name, pi => pi);

            foreach (JProperty item in jsonObjs) {
                Resource res = new Resource(item.Name);
                // Each value is deserialized with the calling serializer, so its settings decide
                // how Error or Warning subtypes are restored.
                List<Problem> problems = (List<Problem>)item.Value.ToObject(typeof(List<Problem>), serializer);;
                // Add throws when two names share a Location string, because Resource.Equals
                // compares only that.
                target.Add(res, problems);
            }

            return target;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
            serializer.Serialize(writer, value);
        }

        public override bool CanConvert(Type objectType) {
            return true;
        }
    }
    
}
