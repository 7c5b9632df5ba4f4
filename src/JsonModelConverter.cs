/*
 * Turns iModel JSON text into a tree of plain typed objects and back, and defines the shapes of
 * those objects. Read and Write both go through Newtonsoft.Json with the same settings object, so
 * anything written can be read back by Read. The root is JsonModel: wireframe items hold meshes,
 * meshes hold faces, and material_map entries describe how each material slot is built.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
///     Contains the representation of the compiled iModel JSON file 
///     Used by Newtonsoft.Json to decode the contents of the iModel JSON file
/// </summary>
public class JsonModelConverter
{
    /// <summary>
    /// Deserialises the whole document in one call; JSON fields map onto the lowercase property
    /// names below.
    /// </summary>
    public static JsonModel Read(string json)
    {
        return JsonConvert.DeserializeObject<JsonModel>(json, new ValmemexJsonSerializerSettings());
    }

    /// <summary>
    /// Uses the same settings type as Read, so Vector3 and Vector5 values are written in the form
    /// Read expects.
    /// </summary>
    public static string Write(JsonModel model)
    {
        return JsonConvert.SerializeObject(model, new ValmemexJsonSerializerSettings());
    }

    #region JSON model mapping

    /// <summary>
    /// A face's geometry. A zero normal means each inner list of points is one triangle. Otherwise
    /// points[0] is an outline that is tessellated together with holes.
    /// </summary>
    public class Face
    {
        public string name { get; set; }
        public string texture { get; set; }

        public Vector3 normal { get; set; }

        public Vector3 baseDirX { get; set; }
        public Vector3 baseDirY { get; set; }
        public Vector3 baseLineStart { get; set; }
        public Vector3 baseLineEnd { get; set; }

        /// <summary>
        /// Each Vector5 carries a position, which the generator casts to Vector3, plus u and v
        /// texture coordinates.
        /// </summary>
        public List<List<Vector5>> points { get; set; }
        public List<List<Vector5>> holes { get; set; }
    }

    /// <summary>
    /// One material slot. MaterialGenerator tries resin first, then material, then the slot name
    /// itself, and finally rgb alone.
    /// </summary>
    public class MaterialMap
    {
        public string slot { get; set; }
        public string material { get; set; }
        public string resin { get; set; }
        public Rgb rgb { get; set; }
        public string Hint { get; set; }
        /// <summary>
        /// Nullable tint from 0 to 255. A value of 0 or null leaves the base material's colour
        /// untouched.
        /// </summary>
        public int? tint { get; set; }
    }

    public class Mesh
    {
        public string name { get; set; }
        public List<Face> faces { get; set; }
        public string bar_material { get; set; }
    }

    public class Properties
    {
        public bool debugging { get; set; }
        public List<RequiredPak> requiredPaks { get; set; }
        public bool supportsAR { get; set; }
        public bool supportsVR { get; set; }
    }

    public class RequiredPak
    {
        public string assetClass { get; set; }
        public string assetName { get; set; }
        public int assetVersion { get; set; }
    }

    /// <summary>
    /// Channels are 0 to 255 and are divided by 255 to give Unity colours.
    /// </summary>
    public class Rgb
    {
        public int R { get; set; }
        public int G { get; set; }
        public int B { get; set; }
        public int A { get; set; }
    }

    public class JsonModel
    {
        public Properties properties { get; set; }
        public List<Wireframe> wireframe { get; set; }
        public List<object> model_map { get; set; }
        public List<string> materials { get; set; }
        public List<string> models { get; set; }
        public List<MaterialMap> material_map { get; set; }
    }

    public class Wireframe
    {
        public string type { get; set; }
        public string id { get; set; }
        public string layer { get; set; }
        public List<Mesh> meshes { get; set; }
    }

    #endregion
}
