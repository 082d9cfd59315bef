/*
 * Json.NET converter that writes a Message as a link object of the form {"href": Href} and reads a
 * full Message back through the serializer, so only the link is written out.
 */
using MessageBird.Objects;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace MessageBird.Json.Converters
{
    internal class MessageConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var message = value as Message;
            var links = new Dictionary<string, string>();

            // A null or non-Message value still writes an object, {"href": null}, rather than a
            // bare JSON null.
            if (message == null)
            {
                links.Add("href", null);
            }
            else
            {
                links.Add("href", message.Href);
            }

            serializer.Serialize(writer, links);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return serializer.Deserialize<Message>(reader);
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(Message).IsAssignableFrom(objectType);
        }
    }
}
