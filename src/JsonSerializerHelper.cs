using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

/// <summary>
/// JSON helpers built on DataContractJsonSerializer, so only DataMember properties are read or
/// written.
/// </summary>
internal class JsonSerializerHelper
{
    /// <summary>
    /// Deserializes a JSON string to the respective object type
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="json"></param>
    /// <returns></returns>
    public static T DeserializeFromJson<T>(string json)
    {
        var obj = default(T);
        var serializer = new DataContractJsonSerializer(typeof(T));
        using (var ms = new MemoryStream())
        {
            // UTF-8 bytes are copied into a stream because the serializer reads streams, not
            // strings. A null json throws ArgumentNullException.
            var data = Encoding.UTF8.GetBytes(json);
            ms.Write(data, 0, data.Length);
            // Rewinds after writing; otherwise ReadObject starts at the end and fails.
            ms.Position = 0;
            obj = (T) serializer.ReadObject(ms);
        }
        return obj;
    }

    /// <summary>
    /// Serializes an object value to its string representation using JSON
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="obj"></param>
    /// <returns></returns>
    public static string SerializeToJson<T>(T obj)
    {
        string json = "";
        var serializer = new DataContractJsonSerializer(typeof(T));
        using (var ms = new MemoryStream())
        {
            serializer.WriteObject(ms, obj);
            // Rewinds so that the reader sees the JSON just written. The StreamReader detects
            // UTF-8 from the bytes.
            ms.Position = 0;
            using (var sr = new StreamReader(ms))
            {
                json = sr.ReadToEnd();
            }
        }
        return json;
    }
}
