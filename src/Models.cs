/*
 * Plain data classes for a scene configuration read from JSON: asset list, base URL, camera pose
 * and lighting. Config.Load deserializes with ValmemexJsonSerializerSettings, whose converters
 * read vectors from objects or arrays, enums from their names, and these classes by JSON key
 * matched without case or punctuation. Nested Environment and Lighting start as empty instances,
 * so they are not null when the JSON omits them.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Collections.Generic;
using System;
using JsonConverter = Newtonsoft.Json.JsonConverter;
using UnityEngine;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;

public class Config
{
    [JsonProperty(PropertyName = "assets", NullValueHandling = NullValueHandling.Ignore)]
    public List<string> Assets { get; set; }

    [JsonProperty(PropertyName = "baseUrl", NullValueHandling = NullValueHandling.Ignore)]
    public string BaseUrl { get; set; }

    [JsonProperty(PropertyName = "environment")]
    public Environment Environment { get; set; } = new Environment();

    static public Config Load(string json)
    {
        // Keys such as "base_url" or "BaseURL" also reach BaseUrl, because the lax converter
        // strips non-alphanumerics and ignores case; unknown keys are skipped.
        return JsonConvert.DeserializeObject<Config>(json, new ValmemexJsonSerializerSettings());
    }
}

public class Lighting
{
    [JsonProperty(PropertyName = "ambientLight")]
    public Color4 AmbientLight { get; set; }

    [JsonProperty(PropertyName = "lightSources")]
    public List<ValmemexLight> LightSources { get; private set; } = new List<ValmemexLight>();
}

/// <summary>
/// Lowercase members match the lowercase strings the StringEnumConverter reads, such as "spot".
/// </summary>
public enum ValmemexLightType
{
    point,
    spot,
    parallel
}

public class ValmemexLight
{
    [JsonProperty(PropertyName = "name", NullValueHandling = NullValueHandling.Ignore)]
    public string Name { get; set; }

    [JsonProperty(PropertyName = "type", NullValueHandling = NullValueHandling.Ignore)]
    public ValmemexLightType Type { get; set; }

    [JsonProperty(PropertyName = "position", NullValueHandling = NullValueHandling.Ignore)]
    public Vector3 Position { get; set; }

    [JsonProperty(PropertyName = "direction", NullValueHandling = NullValueHandling.Ignore)]
    public Vector3 Direction { get; set; }

    [JsonProperty(PropertyName = "colour", NullValueHandling = NullValueHandling.Ignore)]
    public Color4 Colour { get; set; }
    
    [JsonProperty(PropertyName = "radius", NullValueHandling = NullValueHandling.Ignore)]
    public float Radius { get; set; }

    [JsonProperty(PropertyName = "outerCone", NullValueHandling = NullValueHandling.Ignore)]
    public float OuterCone { get; set; }
    
    [JsonProperty(PropertyName = "innerCone", NullValueHandling = NullValueHandling.Ignore)]
    public float InnerCone { get; set; }

    public ValmemexLight() { }
    
    /// <summary>
    /// Sets only the outer cone; every other member keeps its default value.
    /// </summary>
    public ValmemexLight(float outerCone)
    {
        OuterCone = outerCone;
    }
}

public class Environment
{
    [JsonProperty(PropertyName = "camera", NullValueHandling = NullValueHandling.Ignore)]
    public Vector3 Camera { get; set; }

    [JsonProperty(PropertyName = "cameraRotation", NullValueHandling = NullValueHandling.Ignore)]
    public Vector3 CameraRotation { get; set; }

    [JsonProperty(PropertyName = "lighting")]
    public Lighting Lighting { get; private set; } = new Lighting();
}
