/*
 * Json.NET converters used by ValmemexJsonSerializerSettings. LaxPropertyNameMatchingConverter
 * reads ordinary classes by matching JSON keys to properties loosely, building and caching a
 * per-type map of normalized names on first use, and never writes. The vector converters write
 * Unity vectors as objects with one key per component and, except for Vector2, read them back from
 * either such an object or a plain array of floats.
 */
using JsonConverter = Newtonsoft.Json.JsonConverter;
using Newtonsoft.Json;
using UnityEngine;
using Newtonsoft.Json.Linq;
using System;
using System.Reflection;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

/// <summary>
/// A read-only converter that fills a new instance through reflection instead of Json.NET's
/// contract resolution.
/// </summary>
class LaxPropertyNameMatchingConverter : JsonConverter
{
	/// <summary>
	/// Property maps are built once for each type and reused.
	/// </summary>
	private readonly Dictionary<Type, Dictionary<string, PropertyInfo>> _classCache = new Dictionary<Type, Dictionary<string, PropertyInfo>>();

	public override bool CanConvert(Type objectType)
	{
		// Every non-System class is taken, including the Unity types that reach it, but not arrays.
		return objectType.IsClass && !objectType.IsArray && !objectType.FullName.StartsWith("System.");
	}

	/// <summary>
	/// With CanWrite false, Json.NET serializes these types by its default rules and does not call
	/// WriteJson.
	/// </summary>
	public override bool CanWrite
	{
		get { return false; }
	}

	public override object ReadJson(JsonReader reader,
		Type objectType, object existingValue, JsonSerializer serializer)
	{
		// The object is made through the public parameterless constructor, and only keys present
		// in the JSON are set, so defaults from field initializers survive missing keys.
		object instance = objectType.GetConstructor(System.Type.EmptyTypes)?.Invoke(null);

		// The first read of a type builds its map in the else branch; later reads reuse it.
		if (_classCache.ContainsKey(objectType))
        {
			JObject jo = JObject.Load(reader);
			Dictionary<string, PropertyInfo> nMap = _classCache[objectType];
			foreach (JProperty jp in jo.Properties())
			{
				// Keys are normalized the same way as property names and the map ignores case, so
				// "ambient_light", "Ambient-Light" and "ambientLight" all reduce to "ambientLight"
				// and match. Keys with no matching property are skipped.
				string jpname = Regex.Replace(jp.Name, "[^A-Za-z0-9]+", "");
				if (nMap.ContainsKey(jpname))
				{
					// Each value is converted with the same serializer, so nested classes, vectors
					// and enums go through the other converters.
					nMap[jpname].SetValue(instance, jp.Value.ToObject(nMap[jpname].PropertyType, serializer));
				}
			}
		}
		else
		{
			// GetProperties returns only public properties.
			PropertyInfo[] properties = objectType.GetProperties();
			Dictionary<string, PropertyInfo> nMap = new (StringComparer.OrdinalIgnoreCase);
			foreach (PropertyInfo property in properties)
			{
				JsonPropertyAttribute jsonProperty = property.GetCustomAttribute<JsonPropertyAttribute>();
				JsonIgnoreAttribute jsonIgnore = property.GetCustomAttribute<JsonIgnoreAttribute>();
				// A property is mapped only if it is not [JsonIgnore] and has a setter. A JsonProperty
				// name is preferred over the member name.
				if (jsonIgnore == null)
				{
					if (property.SetMethod != null)
					{
						if (jsonProperty != null || property.GetMethod != null)
						{
							string jpname = property.Name;
							if (jsonProperty?.PropertyName != null)
							{
								jpname = jsonProperty.PropertyName;
							}
							jpname = Regex.Replace(jpname, "[^A-Za-z0-9]+", "");
							// Two properties whose names normalize to the same key, ignoring case,
							// make Add throw ArgumentException.
							nMap.Add(jpname, property);
						}
					}
				}
			}
			// The map is cached before the JSON is read, so a read that fails afterwards still
			// leaves the map for later calls.
			_classCache.Add(objectType, nMap);

			JObject jo = JObject.Load(reader);
			foreach (JProperty jp in jo.Properties())
			{
				string jpname = Regex.Replace(jp.Name, "[^A-Za-z0-9]+", "");
				if (nMap.ContainsKey(jpname))
				{
					nMap[jpname].SetValue(instance, jp.Value.ToObject(nMap[jpname].PropertyType, serializer));
				}
			}
		}
		return instance;
	}

	public override void WriteJson(JsonWriter writer, 
		object value, JsonSerializer serializer)
	{
		// Use default serializer - we only need deserialization
		throw new NotSupportedException();
	}
}

// Converters for the Unity vector types; values are read from objects or from arrays of floats.

class JsonVector2Converter : JsonConverter<Vector2>
{
	public override void WriteJson(JsonWriter writer, Vector2 value, JsonSerializer serializer)
	{
		JObject jo = new JObject();
		jo.Add("x", value.x);
		jo.Add("y", value.y);
		jo.WriteTo(writer);
	}

	public override Vector2 ReadJson(JsonReader reader, Type objectType, Vector2 existingValue,
		bool hasExistingValue, JsonSerializer serializer)
	{
		return existingValue;
	}

	public override bool CanWrite
	{
		get { return true; }
	}

	/// <summary>
	/// With CanRead false, Json.NET never calls ReadJson here, so this converter only writes
	/// Vector2.
	/// </summary>
	public override bool CanRead
	{
		get { return false; }
	}
}

class JsonVector3Converter : JsonConverter<Vector3>
{
	public override void WriteJson(JsonWriter writer, Vector3 value, JsonSerializer serializer)
	{
		JObject jo = new JObject();
		jo.Add("x", value.x);
		jo.Add("y", value.y);
		jo.Add("z", value.z);
		jo.WriteTo(writer);
	}

	public override Vector3 ReadJson(JsonReader reader, Type objectType, Vector3 existingValue,
		bool hasExistingValue, JsonSerializer serializer)
	{
		JToken token = JToken.Load(reader);
		// The object form needs keys x, y and z and ignores others; the array form needs exactly
		// three floats, e.g. [1,2,3] gives (1,2,3). Any other count, and any other token type such
		// as a number or string, throws JsonSerializationException.
		if (token.Type == JTokenType.Object)
		{
			JObject jo = (JObject)token;
			return new Vector3(
				jo["x"].Value<float>(),
				jo["y"].Value<float>(),
				jo["z"].Value<float>());
		}

		if (token.Type == JTokenType.Array)
		{
			var values = token.ToObject<List<float>>();
			if (values.Count == 3)
			{ 
				return new Vector3(values[0], values[1], values[2]);
			}
			else
			{
				throw new JsonSerializationException("Vector has invalid number of elements");
			}
		}

		throw new JsonSerializationException("Vector has invalid object type");
	}

	public override bool CanWrite
	{
		get { return true; }
	}

	public override bool CanRead
	{
		get { return true; }
	}
}

class JsonVector4Converter : JsonConverter<Vector4>
{
	public override void WriteJson(JsonWriter writer, Vector4 value, JsonSerializer serializer)
	{
		JObject jo = new JObject();
		jo.Add("x", value.x);
		jo.Add("y", value.y);
		jo.Add("z", value.z);
		jo.Add("w", value.w);
		jo.WriteTo(writer);
	}

	public override Vector4 ReadJson(JsonReader reader, Type objectType, Vector4 existingValue,
		bool hasExistingValue, JsonSerializer serializer)
	{
		JToken token = JToken.Load(reader);
		// Same rules as the Vector3 reader, with a fourth component w and exactly four floats in
		// an array.
		if (token.Type == JTokenType.Object)
		{
			JObject jo = (JObject)token;
			return new Vector4(
				jo["x"].Value<float>(),
				jo["y"].Value<float>(),
				jo["z"].Value<float>(),
				jo["w"].Value<float>());
		}

		if (token.Type == JTokenType.Array)
		{
			var values = token.ToObject<List<float>>();
			if (values.Count == 4)
			{
				return new Vector4(values[0], values[1], values[2], values[3]);
			}
			else
			{
				throw new JsonSerializationException("Vector has invalid number of elements");
			}
		}

		throw new JsonSerializationException("Vector has invalid object type");
	}

	public override bool CanWrite
	{
		get { return true; }
	}

	public override bool CanRead
	{
		get { return true; }
	}
}

class JsonVector5Converter : JsonConverter<Vector5>
{
	public override void WriteJson(JsonWriter writer, Vector5 value, JsonSerializer serializer)
	{
		JObject jo = new JObject();
		jo.Add("x", value.x);
		jo.Add("y", value.y);
		jo.Add("z", value.z);
		jo.Add("u", value.u);
		jo.Add("v", value.v);
		jo.WriteTo(writer);
	}

	public override Vector5 ReadJson(JsonReader reader, Type objectType, Vector5 existingValue,
		bool hasExistingValue, JsonSerializer serializer)
	{
		JToken token = JToken.Load(reader);
		if (token.Type == JTokenType.Object)
		{
			JObject jo = (JObject)token;
			return new Vector5(
				jo["x"].Value<float>(),
				jo["y"].Value<float>(),
				jo["z"].Value<float>(),
				jo["u"].Value<float>(),
				jo["v"].Value<float>());
		}

		// Arrays of five floats fill every component; arrays of three fill x, y and z and set u
		// and v to 0, e.g. [1,2,3] gives (1,2,3,0,0). The object form needs all five keys.
		if (token.Type == JTokenType.Array)
		{
			var values = token.ToObject<List<float>>();
			if (values.Count == 5)
			{
				return new Vector5(values[0], values[1], values[2], values[3], values[4]);
			}
			else if (values.Count == 3)
			{
				return new Vector5(values[0], values[1], values[2], 0, 0);
			}
			else
			{
				throw new JsonSerializationException("Vector has invalid number of elements");
			}
		}

		throw new JsonSerializationException("Vector has invalid object type");
	}

	public override bool CanWrite
	{
		get { return true; }
	}

	public override bool CanRead
	{
		get { return true; }
	}
}
