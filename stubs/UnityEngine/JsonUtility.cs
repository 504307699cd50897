// Stand-in for Unity's engine: JsonUtility, handing on to Newtonsoft.Json over serialized fields.
using System;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>
    /// Serialization goes through Newtonsoft.Json, and FromJson then calls
    /// SerializedFields.FillDefaults on the result, which FromJsonOverwrite skips.
    /// </summary>
    public static class JsonUtility
    {
        public static string ToJson(object obj)
        {
            return ToJson(obj, false);
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            return obj == null ? "" : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None);
        }

        public static T FromJson<T>(string json)
        {
            return (T)FromJson(json, typeof(T));
        }

        public static object FromJson(string json, Type type)
        {
            var obj = JsonConvert.DeserializeObject(json, type);
            SerializedFields.FillDefaults(obj);
            return obj;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            JsonConvert.PopulateObject(json, objectToOverwrite);
        }
    }
}
