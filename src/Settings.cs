using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using UnityEngine;
using JsonConverter = Newtonsoft.Json.JsonConverter;
using JsonReader = Newtonsoft.Json.JsonReader;
using JsonSerializer = Newtonsoft.Json.JsonSerializer;
using System.Reflection;

/// <summary>
/// Members marked [Obsolete] are still read from JSON but are never written.
/// </summary>
public class ExcludeObsoletePropertiesResolver : DefaultContractResolver
{
	protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
	{
		var property = base.CreateProperty(member, memberSerialization);
		if (property.AttributeProvider != null && property.AttributeProvider.GetAttributes(true).OfType<ObsoleteAttribute>().Any())
		{
			property.ShouldSerialize = obj => false;
		}

		return property;
	}

}

// Generic Json Serialization settings shared across the gamne, with support for converting all of the Valmemex graphics types
public class ValmemexJsonSerializerSettings : JsonSerializerSettings
{
    /// <summary>
    /// Custom JSON converters to bypass Unity's broken objects when serializing / deserializing to disk.
    /// </summary>
    public new IList<JsonConverter> Converters
    {
        get { return base.Converters; }
        // A list assigned from outside goes before the built-in converters and never replaces
        // them.
        set { SetConverters(value); }
    }

    /// <summary>
    /// Calling SetConverters(null) installs the built-in converters, so every instance starts with
    /// them.
    /// </summary>
    public ValmemexJsonSerializerSettings()
    {
        SetConverters(null);
        NullValueHandling = NullValueHandling.Ignore;
        ContractResolver = new ExcludeObsoletePropertiesResolver();
    }

    /// <summary>
    /// Add any Game or App specific Json Serializers 
    /// </summary>
    /// <remarks>
    /// Note that Json.NET only uses the first matching converter in the converters collection.  Json.NET will loop through all converters and
    /// check "CanConvert".  The first one to return true is used. This can cause issues for more custom converters with more complicated situations
    /// that might need their own strict type handling.  To accommodate this situation, a JsonConverter that is overriding CanConvert should
    /// say yes only for the exact type, otherwise it will end up eating conversions that should be inherited.
    /// """
    /// see: https://www.newtonsoft.com/json/help/html/T_Newtonsoft_Json_Serialization_JsonConverter.htm
    /// """
    /// This is also a limitation of Unity's JsonUtility converters. Additionally this means that overloaded or inherited methods / parameters
    /// need to be declared first since they will catch downstream calls first.
    /// </remarks>
    /// <param name="list"></param>
    private void SetConverters(IList<JsonConverter> list)
    {
        // Order matters because Json.NET uses the first converter that accepts a type.
        // LaxPropertyNameMatchingConverter accepts almost every class, so it must stay after the
        // type-specific converters, including those passed in.
        var customconverters = new List<JsonConverter>()
        {
            new JsonVector2Converter(),
            new JsonVector3Converter(),
            new JsonVector4Converter(),
            new JsonVector5Converter(),
            new JsonQuaternionConverter(),
            new JsonColor4Converter(),
            new JsonBoolConverter(),
            new StringEnumConverter(),
            new LaxPropertyNameMatchingConverter(),
        };
        if (list != null)
            customconverters.InsertRange(0, list);
        base.Converters = customconverters;
    }
}
