/*
 * Json.NET converter for Recipients that writes either a bare array of MSISDNs or the whole
 * object, chosen by SerializeMsisdnsOnly. It reads either shape back by checking the first token.
 */
using MessageBird.Objects;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace MessageBird.Json.Converters
{
    internal class RecipientsConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var recipients = value as Recipients;

            if (recipients == null)
            {
                writer.WriteNull();
                return;
            }

            // For example, two recipients with Msisdn 1 and 2 are written as [1,2], and every
            // other recipient field is dropped.
            if (recipients.SerializeMsisdnsOnly)
            {
                writer.WriteStartArray();
                foreach (Recipient recipient in recipients.Items)
                {
                    serializer.Serialize(writer, recipient.Msisdn);
                }
                writer.WriteEndArray();
                return;
            }

            serializer.Serialize(writer, recipients);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // An array is read as List<long> and passed to the Recipients constructor, and an
            // object is read as a full Recipients. Any other token throws
            // JsonSerializationException, and the message names that token.
            if (reader.TokenType == JsonToken.StartArray)
            {
                return new Recipients(serializer.Deserialize<List<long>>(reader));
            }
            if (reader.TokenType == JsonToken.StartObject)
            {
                return serializer.Deserialize<Recipients>(reader);
            }
            throw new JsonSerializationException(string.Format("Unexpected token '{0}' when parsing recipients.", reader.TokenType));
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(Recipients).IsAssignableFrom(objectType);
        }
    }
}
