// Stand-in for UnityEngine.JsonUtility (Unity engine), written from the game's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    // Unity's field rules (see SerializationRules), handed on to Newtonsoft.Json: writing goes
    // through a contract resolver, reading fills the fields from the parsed JSON.
    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(),
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            TypeNameHandling = TypeNameHandling.None,
            NullValueHandling = NullValueHandling.Include,
            MissingMemberHandling = MissingMemberHandling.Ignore
        };

        public static string ToJson(object obj)
        {
            return ToJson(obj, false);
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
            {
                return string.Empty;
            }
            JsonSerializer serializer = JsonSerializer.Create(settings);
            using (StringWriter text = new StringWriter())
            using (JsonTextWriter writer = new JsonTextWriter(text))
            {
                writer.Formatting = prettyPrint ? Formatting.Indented : Formatting.None;
                writer.Indentation = 4;
                serializer.Serialize(writer, obj);
                writer.Flush();
                return text.ToString();
            }
        }

        public static T FromJson<T>(string json)
        {
            return (T)FromJson(json, typeof(T));
        }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }
            if (typeof(MonoBehaviour).IsAssignableFrom(type) || typeof(ScriptableObject).IsAssignableFrom(type))
            {
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            }
            object instance = SerializationRules.CreateInstance(type);
            Populate(Parse(json), instance, JsonSerializer.Create(settings));
            return instance;
        }

        // Fields missing from the JSON keep their values, nested objects included.
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json))
            {
                return;
            }
            if (objectToOverwrite == null)
            {
                throw new ArgumentNullException(nameof(objectToOverwrite));
            }
            Populate(Parse(json), objectToOverwrite, JsonSerializer.Create(settings));
        }

        private static JObject Parse(string json)
        {
            JToken token;
            try
            {
                token = JToken.Parse(json);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
            if (!(token is JObject obj))
            {
                throw new ArgumentException("JSON must represent an object type.");
            }
            return obj;
        }

        private static void Populate(JObject json, object target, JsonSerializer serializer)
        {
            foreach (FieldInfo field in SerializationRules.SerializedFields(target.GetType()))
            {
                if (json.TryGetValue(field.Name, out JToken token))
                {
                    field.SetValue(target, ReadValue(token, field.FieldType, field.GetValue(target), serializer));
                }
            }
        }

        private static object ReadValue(JToken token, Type type, object existing, JsonSerializer serializer)
        {
            if (typeof(Object).IsAssignableFrom(type))
            {
                return existing;
            }
            Type element = ElementType(type);
            if (element != null)
            {
                if (!(token is JArray array))
                {
                    return existing;
                }
                IList items = type.IsArray ? (IList)Array.CreateInstance(element, array.Count) : (IList)Activator.CreateInstance(type);
                for (int i = 0; i < array.Count; i++)
                {
                    object item = ReadValue(array[i], element, null, serializer);
                    if (type.IsArray)
                    {
                        items[i] = item;
                    }
                    else
                    {
                        items.Add(item);
                    }
                }
                return items;
            }
            if (IsComposite(type))
            {
                if (!(token is JObject obj))
                {
                    return existing;
                }
                object instance = existing ?? SerializationRules.CreateInstance(type);
                Populate(obj, instance, serializer);
                return instance;
            }
            try
            {
                return token.ToObject(type, serializer);
            }
            catch (Exception e) when (e is JsonException || e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
            {
                return existing;
            }
        }

        private static bool IsComposite(Type type)
        {
            return !type.IsPrimitive && !type.IsEnum && type != typeof(string) && !typeof(Object).IsAssignableFrom(type);
        }

        private static Type ElementType(Type type)
        {
            if (type.IsArray)
            {
                return type.GetElementType();
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return type.GetGenericArguments()[0];
            }
            return null;
        }

        private sealed class UnityContractResolver : DefaultContractResolver
        {
            private static readonly ObjectReferenceConverter objectReferenceConverter = new ObjectReferenceConverter();

            public UnityContractResolver()
            {
                IgnoreSerializableInterface = true;
                IgnoreSerializableAttribute = true;
                IgnoreIsSpecifiedMembers = true;
                IgnoreShouldSerializeMembers = true;
            }

            protected override JsonContract CreateContract(Type objectType)
            {
                JsonContract contract = base.CreateContract(objectType);
                contract.Converter = null;
                if (contract is JsonObjectContract objectContract)
                {
                    objectContract.OnDeserializedCallbacks.Clear();
                    objectContract.OnDeserializingCallbacks.Clear();
                    objectContract.OnSerializedCallbacks.Clear();
                    objectContract.OnSerializingCallbacks.Clear();
                    objectContract.ExtensionDataGetter = null;
                }
                return contract;
            }

            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                List<JsonProperty> properties = new List<JsonProperty>();
                foreach (FieldInfo field in SerializationRules.SerializedFields(type))
                {
                    JsonProperty property = new JsonProperty
                    {
                        PropertyName = field.Name,
                        UnderlyingName = field.Name,
                        PropertyType = field.FieldType,
                        DeclaringType = field.DeclaringType,
                        ValueProvider = new UnityValueProvider(field),
                        Readable = true,
                        Writable = true
                    };
                    if (typeof(Object).IsAssignableFrom(field.FieldType))
                    {
                        property.Converter = objectReferenceConverter;
                    }
                    else if (ElementType(field.FieldType) is Type element && typeof(Object).IsAssignableFrom(element))
                    {
                        property.ItemConverter = objectReferenceConverter;
                    }
                    properties.Add(property);
                }
                return properties;
            }
        }

        // Unity never writes null: a missing string is "", a missing list is [] and a missing
        // serializable object is written with its default values.
        private sealed class UnityValueProvider : IValueProvider
        {
            private readonly FieldInfo field;

            public UnityValueProvider(FieldInfo field)
            {
                this.field = field;
            }

            public object GetValue(object target)
            {
                object value = field.GetValue(target);
                if (value != null || typeof(Object).IsAssignableFrom(field.FieldType))
                {
                    return value;
                }
                Type type = field.FieldType;
                if (type == typeof(string))
                {
                    return string.Empty;
                }
                if (type.IsArray)
                {
                    return Array.CreateInstance(type.GetElementType(), 0);
                }
                return SerializationRules.CreateInstance(type);
            }

            public void SetValue(object target, object value)
            {
                field.SetValue(target, value);
            }
        }

        // References to Unity objects are written as their instance id.
        private sealed class ObjectReferenceConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteStartObject();
                writer.WritePropertyName("instanceID");
                writer.WriteValue(value is Object unityObject && unityObject != null ? unityObject.GetInstanceID() : 0);
                writer.WriteEndObject();
            }

            public override bool CanRead => false;

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }
    }
}
