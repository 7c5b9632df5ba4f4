/*
 * Json.NET converters for model data. Quaternions are written as x, y, z, w objects and are not
 * read. Colours are read from a byte object or a hex string and written back as a hex string.
 * Booleans also accept text.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;

class JsonQuaternionConverter : JsonConverter<Quaternion>
{
    public override void WriteJson(JsonWriter writer, Quaternion value, JsonSerializer serializer)
    {
        JObject jObject = new JObject();
        jObject.Add("x", value.x);
        jObject.Add("y", value.y);
        jObject.Add("z", value.z);
        jObject.Add("w", value.w);
        jObject.WriteTo(writer);
    }

    public override Quaternion ReadJson(JsonReader reader, Type objectType, Quaternion existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        // We aren't changing anything on the receiving side (Unity) so we can ignore this.
        return existingValue;
    }

    public override bool CanWrite => true;
    /// <summary>
    /// With CanRead false, Json.NET does not use this converter when reading.
    /// </summary>
    public override bool CanRead => false;
}

class JsonColor4Converter : JsonConverter<Color4>
{

    private struct Color4Proxy
    {
        public byte r;
        public byte g;
        public byte b;
        public byte a;
    }

    public override bool CanWrite => true;
    public override bool CanRead => true;

    /// <summary>
    /// Parses "$AABBGGRR", whose first pair is inverted alpha: "$00FF0000" gives opaque blue. A
    /// "_AA" suffix (12 characters in all) replaces alpha with a non-inverted value. Text not
    /// starting with "$" yields opaque black.
    /// </summary>
    private static Color4 ColourFromString(string colourAsString)
    {
        float r = 0, g = 0, b = 0, a = 1.0f;

        if (colourAsString.StartsWith("$"))
        {
            a = 1.0f - (float)Convert.ToInt16(colourAsString.Substring(1, 2), 16) / 255;
            b = (float)Convert.ToInt16(colourAsString.Substring(3, 2), 16) / 255;
            g = (float)Convert.ToInt16(colourAsString.Substring(5, 2), 16) / 255;
            r = (float)Convert.ToInt16(colourAsString.Substring(7, 2), 16) / 255;

            if (colourAsString.Length == 12 && colourAsString[9] == '_')
            {
                a = (float)Convert.ToInt16(colourAsString.Substring(10, 2), 16) / 255;
            }
        }

        return new Color4(r, g, b, a);


    }

    public override Color4 ReadJson(JsonReader reader, Type objectType, Color4 existingValue, bool hasExistingValue,JsonSerializer serializer)
    {
        // Try reading as a struct, if that fails read as a string and
        // parse the value.
        if (reader.Value == null)
        {
            // A null Value means the token is not a primitive, so it is read as an object of
            // 0..255 bytes. A missing "a" stays 0, which gives full transparency.
            var c4 = serializer.Deserialize<Color4Proxy>(reader);
            return new Color4(c4.r / 255f, c4.g / 255f, c4.b / 255f, c4.a / 255f);
        }
        else
        {
            return ColourFromString(reader.Value.ToString());
        }
    }

    public override void WriteJson(JsonWriter writer, Color4 value, JsonSerializer serializer)
    {
        Color4 cd = value;
        // Uses the inverted-alpha order that ColourFromString reads, truncating each channel, so
        // opaque white becomes "$00FFFFFF". No "_AA" suffix is written.
        JValue jValue = new JValue( $"${(int)((1.0f - cd.A) * 255):X2}{(int)(cd.B * 255):X2}{(int)(cd.G * 255):X2}{(int)(cd.R * 255):X2}");
        jValue.WriteTo(writer);
    }
}

class JsonBoolConverter : JsonConverter<bool>
{
    public override bool CanWrite => true;
    public override bool CanRead => true;
    public override bool ReadJson(JsonReader reader, Type objectType, bool existingValue, bool hasExistingValue,    JsonSerializer serializer)
    {
        // Read a boolean directly, otherwise parse its text.
        if (reader.Value is bool)
        {
            return (bool)reader.Value;
        }
        else
        {
            string colourAsString = reader.Value.ToString().ToLower();
            // The text is lower-cased first, so "No", "FALSE" and a numeric 0 read as false. Any
            // other value, even an empty string, reads as true.
            if (colourAsString == "false" || colourAsString == "no" || colourAsString=="0")
            {
                return false;
            }
            return true;
        }
    }

    public override void WriteJson(JsonWriter writer, bool value, JsonSerializer serializer)
    {
        JValue jValue = new JValue(value);
        jValue.WriteTo(writer);
    }
}
