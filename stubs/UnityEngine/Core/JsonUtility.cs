// Stand-in for UnityEngine.JsonUtility (Unity engine): hands on to Newtonsoft.Json, reading and writing
// the fields the engine saves (public fields and [SerializeField] private fields, not properties). A field
// holding an engine object is written as {"instanceID": id} and read back from the live objects.
// FromJsonOverwrite fills an existing object, a component included. Text that FromJson cannot parse throws
// an ArgumentException, as the engine's parser does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        /// <summary>
        /// Newtonsoft's MaxDepth limits only reading and throws past 64 levels, whereas Unity's
        /// serializer stops nesting serializable classes at a depth of 10.
        /// </summary>
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldResolver(),
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            MaxDepth = 64
        };

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var writer = new StringWriter();
            using (var json = new JsonTextWriter(writer) { Formatting = prettyPrint ? Formatting.Indented : Formatting.None, Indentation = 4 })
                JsonSerializer.Create(Settings).Serialize(json, obj);
            return writer.ToString();
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            if (string.IsNullOrEmpty(json)) return null;
            try
            {
                return JsonConvert.DeserializeObject(json, type, Settings);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            if (string.IsNullOrEmpty(json)) return;
            JsonConvert.PopulateObject(json, objectToOverwrite, Settings);
        }

        private sealed class FieldResolver : DefaultContractResolver
        {
            private static readonly ObjectReferenceConverter References = new ObjectReferenceConverter();

            protected override List<MemberInfo> GetSerializableMembers(Type objectType) =>
                SerializedFields.Of(objectType).ConvertAll(f => (MemberInfo)f);

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Readable = true;
                property.Writable = true;
                property.Ignored = false;
                Type type = ((FieldInfo)member).FieldType;
                if (typeof(Object).IsAssignableFrom(type))
                    property.Converter = References;
                Type element = type.IsArray ? type.GetElementType() : type.IsGenericType ? type.GetGenericArguments()[0] : null;
                if (element != null && typeof(Object).IsAssignableFrom(element))
                    property.ItemConverter = References;
                return property;
            }
        }

        private sealed class ObjectReferenceConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                var o = value as Object;
                writer.WriteStartObject();
                writer.WritePropertyName("instanceID");
                writer.WriteValue(o == null ? 0 : o.GetInstanceID());
                writer.WriteEndObject();
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                JToken token = JToken.Load(reader);
                int id = token.Type == JTokenType.Object ? (int?)token["instanceID"] ?? 0 : 0;
                if (id == 0) return null;
                foreach (GameObject go in GameObject.LiveSnapshot())
                {
                    if (go.GetInstanceID() == id) return objectType.IsInstanceOfType(go) ? go : null;
                    foreach (Component c in go.ComponentsSnapshot())
                        if (c.GetInstanceID() == id) return objectType.IsInstanceOfType(c) ? c : null;
                }
                return null;
            }
        }
    }
}
