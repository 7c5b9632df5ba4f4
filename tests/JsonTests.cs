/*
 * Checks ValmemexJsonSerializerSettings and the readers built on it: Config.Load for configuration
 * text, Read and Write of JsonModelConverter for models, and JsonConvert with the settings for
 * single types. The tests cover key matching, the accepted colour, vector and boolean forms, a
 * write-then-read round trip and converters the caller adds.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;
using static JsonModelConverter;

public class JsonTests
{
    [Fact]
    public void KeysMatchWhateverTheirCaseAndPunctuation()
    {
        // BASE_URL, Camera-Rotation, light_sources, TYPE and outer cone must each reach their
        // property, and the unknown key must be ignored rather than fail.
        var config = Config.Load("{ \"BASE_URL\": \"http://x\", \"Assets\": [\"a:2\"], \"environment\": { \"Camera-Rotation\": [1, 2, 3], " +
            "\"lighting\": { \"light_sources\": [ { \"TYPE\": \"parallel\", \"outer cone\": 40 } ] } }, \"unknown\": 1 }");
        Assert.Equal("http://x", config.BaseUrl);
        Assert.Equal(new[] { "a:2" }, config.Assets);
        Assert.Equal(new Vector3(1, 2, 3), config.Environment.CameraRotation);
        Assert.Equal(ValmemexLightType.parallel, config.Environment.Lighting.LightSources[0].Type);
        Assert.Equal(40, config.Environment.Lighting.LightSources[0].OuterCone);
    }

    static Color4 Colour(string json) => Config.Load("{ \"environment\": { \"lighting\": { \"ambientLight\": " + json + " } } }").Environment.Lighting.AmbientLight;

    [Fact]
    public void ColoursComeOutInZeroToOne()
    {
        // Going by these cases, the eight hex digits read as an inverted alpha byte, then blue,
        // green and red: $00FF0000 is opaque blue and $FF0000FF is red with alpha 0.
        Assert.Equal(new Color4(0, 0, 1, 1), Colour("\"$00FF0000\""));
        Assert.Equal(new Color4(1, 0, 0, 0), Colour("\"$FF0000FF\""));
        // A _80 suffix sets alpha to 0x80 / 255, and text not in the $ form gives black. An r g b
        // a object is scaled from 0–255, so a = 51 gives 0.2.
        Assert.Equal(new Color4(1, 1, 1, 128 / 255f), Colour("\"$00FFFFFF_80\""));
        Assert.Equal(Color4.Black, Colour("\"red\""));
        Assert.Equal(new Color4(1, 0, 0, 0.2f), Colour("{ \"r\": 255, \"g\": 0, \"b\": 0, \"a\": 51 }"));
        Assert.Equal(new Color(0, 1, 0, 1), (Color)Colour("\"$0000FF00\""));
    }

    [Fact]
    public void VectorsAreArraysOrObjects()
    {
        // A plain array gives x, y and z with u and v left at 0, and an object may add u and v.
        var face = JsonConvert.DeserializeObject<Face>("{ \"normal\": { \"x\": 1, \"y\": 2, \"z\": 3 }, \"points\": [ [ [1, 2, 3], { \"x\": 4, \"y\": 5, \"z\": 6, \"u\": 7, \"v\": 8 } ] ] }",
            new ValmemexJsonSerializerSettings());
        Assert.Equal(new Vector3(1, 2, 3), face.normal);
        Assert.Equal((1f, 2f, 3f, 0f, 0f), (face.points[0][0].x, face.points[0][0].y, face.points[0][0].z, face.points[0][0].u, face.points[0][0].v));
        Assert.Equal((4f, 7f, 8f), (face.points[0][1].x, face.points[0][1].u, face.points[0][1].v));
        // An array of two numbers, or a string, is not a vector and must throw.
        Assert.Throws<JsonSerializationException>(() => Config.Load("{ \"environment\": { \"camera\": [1, 2] } }"));
        Assert.Throws<JsonSerializationException>(() => Config.Load("{ \"environment\": { \"camera\": \"1 2 3\" } }"));
    }

    [Theory]
    [InlineData("false", false)]
    [InlineData("\"No\"", false)]
    [InlineData("\"yes\"", true)]
    public void BooleansMayBeText(string value, bool expected)
    {
        Assert.Equal(expected, Read("{ \"properties\": { \"supportsAR\": " + value + " } }").properties.supportsAR);
    }

    [Fact]
    public void WrittenModelReadsBack()
    {
        var model = new JsonModel
        {
            properties = new Properties { supportsAR = true, requiredPaks = new List<RequiredPak> { new RequiredPak { assetClass = "b/p", assetVersion = 3 } } },
            material_map = new List<MaterialMap> { new MaterialMap { slot = "S", resin = "R", rgb = new Rgb { R = 1, G = 2, B = 3, A = 4 }, tint = 9 } },
            wireframe = new List<Wireframe> { new Wireframe { id = "W", type = "Wall", meshes = new List<JsonModelConverter.Mesh> { new JsonModelConverter.Mesh { name = "M", faces = new List<Face> {
                new Face { texture = "S", normal = new Vector3(0, 0, 1), points = new List<List<Vector5>> { new List<Vector5> { new Vector5(1, 2, 3, 4, 5) } } } } } } } }
        };
        // Writing and reading back must keep each field, and the materials list left null must
        // stay null rather than become empty.
        var back = Read(Write(model));
        Assert.True(back.properties.supportsAR);
        Assert.Equal(("b/p", 3), (back.properties.requiredPaks[0].assetClass, back.properties.requiredPaks[0].assetVersion));
        Assert.Equal(("S", "R", 3, 4, 9), (back.material_map[0].slot, back.material_map[0].resin, back.material_map[0].rgb.B, back.material_map[0].rgb.A, back.material_map[0].tint));
        var face = back.wireframe[0].meshes[0].faces[0];
        Assert.Equal(("W", "M", new Vector3(0, 0, 1)), (back.wireframe[0].id, back.wireframe[0].meshes[0].name, face.normal));
        Assert.Equal((1f, 3f, 5f), (face.points[0][0].x, face.points[0][0].z, face.points[0][0].v));
        Assert.Null(back.materials);
    }

    public class Labelled
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Label { get; set; }
    }

    class LabelConverter : JsonConverter<Labelled>
    {
        public override Labelled ReadJson(JsonReader reader, Type objectType, Labelled existingValue, bool hasExistingValue, JsonSerializer serializer) => new Labelled { Label = (string)reader.Value };
        public override void WriteJson(JsonWriter writer, Labelled value, JsonSerializer serializer) => writer.WriteValue(value.Label);
    }

    [Fact]
    public void ArraysUnnamedPropertiesAndGivenConvertersAreRead()
    {
        Assert.Equal(new[] { new Vector3(1, 2, 3) }, JsonConvert.DeserializeObject<Vector3[]>("[[1, 2, 3]]", new ValmemexJsonSerializerSettings()));
        // The settings must match LABEL to Label here too, and must use a converter the caller
        // adds, which reads a bare string into a Labelled.
        Assert.Equal("a", JsonConvert.DeserializeObject<Labelled>("{ \"LABEL\": \"a\" }", new ValmemexJsonSerializerSettings()).Label);
        var settings = new ValmemexJsonSerializerSettings { Converters = new List<JsonConverter> { new LabelConverter() } };
        Assert.Equal("b", JsonConvert.DeserializeObject<Labelled>("\"b\"", settings).Label);
    }
}
