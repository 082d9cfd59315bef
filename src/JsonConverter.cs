/*
 * Two Json.NET converters control how DynamicRecord and ReferenceCollection values, including
 * derived types, are written and read. A DynamicRecord is written as an object with a single "key"
 * property holding its Value. When its Parse flag is set, a ReferenceCollection is written as an
 * array of longs. Reading one accepts only an array of longs or null.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

internal class DynamicRecordConverter : JsonConverter
{
    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        // A value that is not a DynamicRecord leaves this null, so the output is {"key": null}
        // rather than an error.
        var pairs = value as DynamicRecord;

        var obj = new Dictionary<string, string>
        {
            { "key", pairs?.Value }
        };

        serializer.Serialize(writer, obj);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        return serializer.Deserialize<DynamicRecord>(reader);
    }

    public override bool CanConvert(Type objectType)
    {
        return typeof(DynamicRecord).IsAssignableFrom(objectType);
    }
}


internal class ReferenceCollectionConverter : JsonConverter
{
    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        var v = value as ReferenceCollection;

        if (v == null)
        {
            writer.WriteNull();
            return;
        }

        // When Parse is false the references are written by the serializer's own handling rather
        // than as numbers.
        if (!v.Parse)
        {
            serializer.Serialize(writer, v.Values);
            return;
        }

        writer.WriteStartArray();
        // Each element contributes its AsLongValue, so two references whose long values are 5 and
        // 9 are written as [5,9].
        foreach (var i in v.Values)
            serializer.Serialize(writer, i.AsLongValue);
        writer.WriteEndArray();
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == Newtonsoft.Json.JsonToken.StartArray)
        {
            return new ReferenceCollection(serializer.Deserialize<List<long>>(reader));
        }
        else if (reader.TokenType == Newtonsoft.Json.JsonToken.Null)
        {
            return null;
        }

        // Any other token, such as a bare number or an object, is rejected with an exception
        // naming that token type.
        throw new JsonSerializationException(string.Format("Token type '{0}' not supported, expecting Array or Null", reader.TokenType));
    }

    public override bool CanConvert(Type objectType)
    {
        return typeof(ReferenceCollection).IsAssignableFrom(objectType);
    }
}
