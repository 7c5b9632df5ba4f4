/*
 * Builds GameObjects from the wireframe part of a parsed JSON model. GenerateModel clears the
 * root, makes one child per wireframe item, and hands each to GenerateModelItem. GenerateModelItem
 * turns every face into its own submesh, either from ready-made triangles or by tessellating an
 * outline with holes, and picks each face's material from the shared MaterialGenerator dictionary.
 * Every vertex widens the vMin/vMax bounds through UpdateCentre. MirrorObject then uses those
 * bounds, after all items are built, to flip the root on x and move its centre.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
///     Given a JSON representation of an in-app-building and the loaded maerials list,
///     generate a 3d game object composed of wireframe and face components.
/// </summary>
public class ModelGenerator
{
    /// <summary>
    /// Running bounds in the converted coordinates. They are reset by GenerateModel, widened by
    /// UpdateCentre and read by MirrorObject, so they only hold for a single GenerateModel call.
    /// </summary>
    private Vector3 vMax;
    private Vector3 vMin;

    /// <summary>
    /// One Unity Mesh per JSON mesh and one submesh per face, with the material list in the same
    /// order as the submeshes.
    /// </summary>
    private void GenerateModelItem(GameObject gameObject, MaterialGenerator materials,
        JsonModelConverter.Wireframe item)
    {
        // An object holds one renderer and filter, so each mesh after the first goes on a child.
        foreach (var mesh in item.meshes)
        {
            var meshObject = gameObject;
            if (gameObject.GetComponent<MeshFilter>() != null)
            {
                meshObject = new GameObject(mesh.name ?? gameObject.name);
                meshObject.transform.SetParent(gameObject.transform, false);
            }
            var renderer = meshObject.AddComponent<MeshRenderer>();
            var meshFilter = meshObject.AddComponent<MeshFilter>();
            var m = new Mesh();
            meshFilter.mesh = m;
            var meshComponentFaces = new List<Vector3>();
            var meshComponentNormals = new List<Vector3>();
            var meshComponentUVs = new List<Vector2>();
            var submeshes = new List<SubMeshDescriptor>();
            var submeshMaterials = new List<Material>();

            int[] newTris;

            var triangles = new List<int>();

            foreach (var face in mesh.faces)
            {
                // The index count and vertex count before this face mark where its submesh starts
                // and the base for its local indices.
                int triCountPre = triangles.Count;
                var vertexBase = meshComponentFaces.Count;

                // A zero normal means the points are ready-made triangles. Each 3-point list adds
                // three unshared vertices that all get the triangle's flat normal, with indices
                // running on from vertexBase. Lists of any other size add nothing.
                if (face.normal == Vector3.zero)
                {
                    int shapeTriangleOffset = vertexBase;
                    foreach (var facePoints in face.points)
                    {
                        if (facePoints.Count == 3)
                        {
                            // precalculate per-face normals, converted like the positions
                            var v0 = (Vector3) facePoints[0];
                            var v1 = (Vector3) facePoints[1];
                            var v2 = (Vector3) facePoints[2];
                            var faceNormal = Vector3.Normalize(Vector3.Cross(v1 - v0, v2 - v0));

                            foreach (var shapePoint5 in facePoints)
                            {
                                var shapePoint = ((Vector3) shapePoint5).ToUnity();
                                UpdateCentre(shapePoint);
                                meshComponentFaces.Add(shapePoint);
                                meshComponentNormals.Add(faceNormal.ToLH());
                                meshComponentUVs.Add(new Vector2(shapePoint5.u, shapePoint5.v));
                                triangles.Add(shapeTriangleOffset++);
                            }
                        }
                    }
                }
                else
                {
                    // The stored normal is replaced by one computed from the first three outline
                    // points, which changes the face object itself. An outline with fewer than
                    // three points skips the face, so no submesh or material entry is added for
                    // it.
                    if (face.points[0].Count >= 3)
                    {
                        // precalculate face normal from 3 points - could also average them
                        face.normal = Vector3.Normalize(Vector3.Cross((Vector3) face.points[0][1] - (Vector3) face.points[0][0],
                            (Vector3) face.points[0][2] - (Vector3) face.points[0][0]));

                        // The triangle indices returned refer to pointsTesselated, so they are
                        // shifted by vertexBase. For example, with 12 vertices already present,
                        // local 0,1,2 become 12,13,14.
                        PolygonTools.TesselatePoly(face.points[0], face.holes, face.normal,
                            out var pointsTesselated,
                            out var trianglesTesselated);

                        // add vertex number base on existing data
                        triangles.AddRange(trianglesTesselated.Select(i => i = i + vertexBase));

                        // generate all per-vertex data
                        foreach (var pointRaw in pointsTesselated)
                        {
                            var point = ((Vector3) pointRaw).ToUnity();
                            UpdateCentre(point);
                            meshComponentFaces.Add(point);
                            meshComponentNormals.Add(face.normal.ToLH());
                            meshComponentUVs.Add(new Vector2(pointRaw.u, pointRaw.v));
                        }
                    }
                    else
                    {
                        continue;
                    }
                }


                // A texture that was never generated still adds a null entry, which keeps the
                // material list the same length as the submesh list.
                if (materials.Materials.ContainsKey(face.texture))
                {
                    submeshMaterials.Add(materials.Materials[face.texture]);
                }
                else
                {
                    submeshMaterials.Add(null);
                }


                // Covers only the indices this face added. A triangle-list face with no 3-point
                // lists still gets an empty submesh.
                var subMesh =
                    new SubMeshDescriptor(triCountPre, triangles.Count - triCountPre, MeshTopology.Triangles);
                submeshes.Add(subMesh);
            }

            renderer.sharedMaterials = submeshMaterials.ToArray();

            // The vertices, normals and uv lists were filled together for each vertex, so they
            // have the same length.
            m.vertices = meshComponentFaces.ToArray();
            m.normals = meshComponentNormals.ToArray();
            m.uv = meshComponentUVs.ToArray();


            newTris = triangles.ToArray();
            // The submesh count must be set before SetTriangles, because that call addresses
            // submeshes by index.
            m.subMeshCount = submeshes.Count;

            var submeshId = 0;
            foreach (var s in submeshes)
            {
                // Each submesh takes its own slice of the shared index array. For example, faces
                // with 6 and 3 indices give slices (0,6) and (6,3). Bounds are recalculated and
                // the base vertex is 0, because the indices are already absolute.
                m.SetTriangles(newTris, s.indexStart, s.indexCount, submeshId, true, 0);
                m.SetSubMesh(submeshId++, s);
            }
        }
    }

    /// <summary>
    /// Rebuilds the whole model under rootObject. Bounds start at opposite extremes so the first
    /// vertex sets both of them, old children are removed, and mirroring runs last, once the bounds
    /// cover every item.
    /// </summary>
    public void GenerateModel(GameObject rootObject, JsonModelConverter.JsonModel model, MaterialGenerator materials)
    {
        vMax = new Vector3(-9999999.0f, -9999999.0f, -9999999.0f);
        vMin = new Vector3(9999999.0f, 9999999.0f, 9999999.0f);

        // Unity's Destroy is deferred to the end of the frame, so the transform can still be
        // enumerated while the children are being removed.
        foreach (Transform child in rootObject.transform) UnityEngine.Object.Destroy(child.gameObject);

        rootObject.transform.position = new Vector3();

        foreach (var item in model.wireframe)
        {
            string name;

            // The name is chosen from id and type, for example "W1 (Wall)", and falls back to type
            // alone, then to the first mesh's name, then to "Item".
            if (!string.IsNullOrEmpty(item.id)) name = $"{item.id} ({item.type})";
            else if (!string.IsNullOrEmpty(item.type)) name = item.type;
            else name = item.meshes.FirstOrDefault().name ?? "Item";

            var obj = new GameObject(name);
            obj.transform.parent = rootObject.transform;

            GenerateModelItem(obj, materials, item);

            // Items marked "Outside", or whose first mesh is named "TFenceWall", go on the Outside
            // layer. The layer is then copied to the direct children that GenerateModelItem
            // created for extra meshes.
            if (item.layer == "Outside")
            {
                obj.layer = LayerMask.NameToLayer("Outside");
            }
            else if (item.meshes.First().name == "TFenceWall")
            {
                obj.layer = LayerMask.NameToLayer("Outside");
            }
            foreach (Transform child in obj.transform) child.gameObject.layer = obj.layer;
        }

        MirrorObject(rootObject);
    }

    /// <summary>
    /// Widens each axis of the bounds on its own, so vMin and vMax can come from different
    /// vertices.
    /// </summary>
    private void UpdateCentre(Vector3 v)
    {
        vMax.x = Math.Max(v.x, vMax.x);
        vMax.y = Math.Max(v.y, vMax.y);
        vMax.z = Math.Max(v.z, vMax.z);

        vMin.x = Math.Min(v.x, vMin.x);
        vMin.y = Math.Min(v.y, vMin.y);
        vMin.z = Math.Min(v.z, vMin.z);
    }

    private void MirrorObject(GameObject obj)
    {
        // Negating the x scale mirrors every child at once, so the individual meshes are left
        // unchanged.
        var scale = obj.transform.localScale;
        scale.x *= -1;
        obj.transform.localScale = scale;

        // Midpoint of the bounds; for example x from 0 to 10 gives 5. Height is dropped so the
        // model stays at y = 0. The mirrored x scale already negates x, so only z is negated.
        var c = (vMax - vMin) / 2.0f + vMin;

        obj.transform.position = new Vector3(c.x, 0, -c.z);
    }
}
