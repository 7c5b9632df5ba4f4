/*
 * Checks polygon tessellation and mesh building from hand-made JSON models. Ring turns flat x,y
 * pairs into Vector5 points with z set to 0 and the pair repeated in the last two components.
 * Model wraps the faces in one Wall item with one mesh, and Build resets the host, generates the
 * model under a root named Model and returns the first child mesh. The tests sum triangle areas,
 * test triangle centres against holes or outlines, and check vertex, uv and normal results.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static JsonModelConverter;

public class TessellationTests
{
    /// <summary>
    /// xy must have an even length, because integer division drops an odd trailing value.
    /// </summary>
    static List<Vector5> Ring(params float[] xy) =>
        Enumerable.Range(0, xy.Length / 2).Select(i => new Vector5(xy[2 * i], xy[2 * i + 1], 0, xy[2 * i], xy[2 * i + 1])).ToList();

    static JsonModel Model(params Face[] faces) => new JsonModel
    {
        properties = new Properties { requiredPaks = new List<RequiredPak>() },
        material_map = new List<MaterialMap>(),
        wireframe = new List<Wireframe> { new Wireframe { id = "W", type = "Wall", meshes = new List<JsonModelConverter.Mesh> { new JsonModelConverter.Mesh { name = "M", faces = faces.ToList() } } } }
    };

    /// <summary>
    /// Only the first MeshFilter under the root is returned, so tests with several meshes look them
    /// up again.
    /// </summary>
    static UnityEngine.Mesh Build(JsonModel model)
    {
        Host.Reset();
        var root = new GameObject("Model");
        new ModelGenerator().GenerateModel(root, model, new MaterialGenerator());
        return root.GetComponentInChildren<MeshFilter>().mesh;
    }

    /// <summary>
    /// Half the length of the cross product is the triangle's area whatever the winding.
    /// </summary>
    static float Area(Vector3 a, Vector3 b, Vector3 c) => Vector3.Cross(b - a, c - a).magnitude / 2;

    [Fact]
    public void WallWithWindowLeavesTheHoleEmpty()
    {
        var mesh = Build(Model(new Face
        {
            texture = "Wall", normal = new Vector3(0, 0, -1),
            points = new List<List<Vector5>> { Ring(0, 0, 0, 3000, 6000, 3000, 6000, 0) },
            holes = new List<List<Vector5>> { Ring(2000, 1000, 4000, 1000, 4000, 2000, 2000, 2000) }
        }));
        var t = mesh.GetTriangles(0);
        // The outer rectangle and the window give 8 vertices, and a rectangle with a rectangular
        // hole needs 8 triangles.
        Assert.Equal(8, mesh.vertices.Length);
        Assert.Equal(8, t.Length / 3);
        float area = 0;
        for (int i = 0; i < t.Length; i += 3)
        {
            Vector3 a = mesh.vertices[t[i]], b = mesh.vertices[t[i + 1]], c = mesh.vertices[t[i + 2]], centre = (a + b + c) / 3;
            // Vertices are expected scaled by 1/1000 with x negated, so the window spanning
            // 2000..4000 by 1000..2000 maps to x -4..-2 and y 1..2.
            Assert.False(centre.x < -2 && centre.x > -4 && centre.y > 1 && centre.y < 2, $"triangle {i / 3} lies in the window");
            area += Area(a, b, c);
        }
        // The 6 by 3 wall covers 18 square units, and removing the 2 by 1 window leaves 16.
        Assert.Equal(18 - 2, area, 3);
        // The uv keeps raw input units, so the corner (6000, 3000) appears unscaled exactly once.
        Assert.Equal(new Vector2(6000, 3000), mesh.uv.Single(uv => uv.x == 6000 && uv.y == 3000));
    }

    [Fact]
    public void ConcaveOutlineIsCoveredExactly()
    {
        // An L shape made of a 4 by 1 base and a 1 by 2 upright, with area 4 + 2 = 6. Its six
        // corners triangulate into 6 - 2 = 4 triangles.
        var outline = Ring(0, 0, 4, 0, 4, 1, 1, 1, 1, 3, 0, 3);
        PolygonTools.TesselatePoly(outline, null, new Vector3(0, 0, 1), out var points, out var indexes);
        Assert.Equal(4, indexes.Count / 3);
        float area = 0;
        for (int i = 0; i < indexes.Count; i += 3)
        {
            Vector3 a = points[indexes[i]], b = points[indexes[i + 1]], c = points[indexes[i + 2]], centre = (a + b + c) / 3;
            Assert.True(centre.x < 1 || centre.y < 1, $"triangle {i / 3} lies outside the L");
            // Each triangle must have a positive z cross product, which means counter-clockwise
            // winding when seen from +z.
            Assert.True(Vector3.Cross(b - a, c - a).z > 0);
            area += Area(a, b, c);
        }
        Assert.Equal(6, area, 4);
    }

    [Fact]
    public void FacesWithTooFewPointsAddNothing()
    {
        var mesh = Build(Model(
            new Face { texture = "Wall", normal = new Vector3(0, 0, 1), points = new List<List<Vector5>> { Ring(0, 0, 1000, 0) } },
            new Face { texture = "Wall", normal = Vector3.zero, points = new List<List<Vector5>> { Ring(0, 0, 1000, 0, 1000, 1000, 0, 1000), Ring(0, 0, 1000, 0, 0, 1000) } }));
        // The two-point face and the zero-normal face together must yield a single submesh holding
        // one triangle of three vertices.
        Assert.Equal(1, mesh.subMeshCount);
        Assert.Equal(3, mesh.vertices.Length);
        Assert.Single(mesh.GetTriangles(0).Chunk(3));
    }

    [Fact]
    public void EveryMeshOfAnItemIsBuiltWithItsNormalsConverted()
    {
        var model = Model(new Face { texture = "Wall", normal = Vector3.zero, points = new List<List<Vector5>> { Ring(0, 0, 1000, 0, 0, 1000) } });
        model.wireframe[0].meshes.Add(new JsonModelConverter.Mesh { name = "N", faces = new List<Face> { new Face { texture = "Wall", normal = new Vector3(0, 0, 1), points = new List<List<Vector5>> { Ring(0, 0, 1000, 0, 0, 1000) } } } });
        Build(model);
        var meshes = GameObject.Find("Model").GetComponentsInChildren<MeshFilter>();
        Assert.Equal(2, meshes.Length);
        // Both faces, one with normal (0,0,1) and one with a zero normal, are expected to end with
        // every vertex normal equal to (0,0,-1).
        Assert.All(meshes.SelectMany(m => m.mesh.normals), n => Assert.Equal(new Vector3(0, 0, -1), n));
    }

    [Fact]
    public void PolygonOnATiltedPlaneIsPlanar()
    {
        var points = new List<Vector5> { new Vector5(1000, 2000, 7000, 0, 0), new Vector5(5000, 1000, 4000, 0, 0), new Vector5(3000, 6000, 1000, 0, 0), new Vector5(2000, 2000, 6000, 0, 0) };
        // Four points on one tilted plane pass with or without a given normal. A fifth point 10
        // units off that plane must make the check fail.
        Assert.True(PolygonTools.CheckPoly(points));
        Assert.True(PolygonTools.CheckPoly(points, new Vector3(1, 1, 1)));
        points.Add(new Vector5(2000, 2000, 6010, 0, 0));
        Assert.False(PolygonTools.CheckPoly(points));
    }
}
