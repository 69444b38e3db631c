/*
 * Newtonsoft.Json converter for decimal and nullable decimal values that accepts JSON numbers as
 * well as numeric strings.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Albelio.Solrimex.Mobile.Helpers;

internal class DecimalConverter : JsonConverter
{
    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(decimal) || objectType == typeof(decimal?);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        JToken token = JToken.Load(reader);
        if (token.Type == JTokenType.Float || token.Type == JTokenType.Integer)
        {
            return token.ToObject<decimal>();
        }
        // Strings are parsed with the en-US culture, so "12.5" reads as 12.5 whatever the device
        // culture; text that is not a number makes decimal.Parse throw.
        if (token.Type == JTokenType.String)
        {
            // try fallback
            return decimal.Parse(token.ToString(), new System.Globalization.CultureInfo("en-US"));
        }
        // A JSON null maps to null only for decimal?; for decimal it falls through to the
        // exception below.
        if (token.Type == JTokenType.Null && objectType == typeof(decimal?))
        {
            return null;
        }

        throw new JsonSerializationException("Unexpected token type: " + token.Type.ToString());
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        // A null value, or one that is not a decimal, is written as JSON null.
        decimal? v = null;
        if(value != null)
        {
            v = value as decimal?;
            if (v != null)
            {
                v = new decimal(Convert.ToDouble(v));
            }
        }
        JToken t = JToken.FromObject((object)v);
        t.WriteTo(writer);
    }
}
