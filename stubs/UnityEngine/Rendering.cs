// Stand-in for the Unity engine's rendering types (UnityEngine, UnityEngine.Rendering): nothing is
// drawn; cameras, lights, meshes and materials hold their values for the code and the host to read.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60;

        public static Camera main => GameObject.FindGameObjectWithTag("MainCamera")?.GetComponent<Camera>();

        /// <summary>The ray from the camera through a screen point, for a perspective camera.</summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float t = Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2), aspect = (float)Screen.width / Screen.height;
            var dir = new Vector3((pos.x / Screen.width * 2 - 1) * t * aspect, (pos.y / Screen.height * 2 - 1) * t, 1);
            return new Ray(transform.position, transform.rotation * dir);
        }
    }

    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }

    public class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public Color color = Color.white;
        public float intensity = 1;
        public float range = 10;
        public float spotAngle = 30;
        public float innerSpotAngle = 21.8f;
        public float colorTemperature = 6570;
    }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; }
        public static float ambientIntensity { get; set; } = 1;
        public static SphericalHarmonicsL2 ambientProbe { get; set; }
    }

    public class ReflectionProbe : Behaviour
    {
        /// <summary>
        /// Nothing is rendered and 0 comes back; in Unity the call starts a probe render and
        /// returns its ID.
        /// </summary>
        public int RenderProbe() => 0;
    }

    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public class Mesh : Object
    {
        readonly List<int[]> triangles = new List<int[]>();
        readonly List<SubMeshDescriptor> descriptors = new List<SubMeshDescriptor>();

        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];

        public int subMeshCount
        {
            get => triangles.Count;
            set
            {
                while (triangles.Count < value) { triangles.Add(new int[0]); descriptors.Add(new SubMeshDescriptor()); }
                if (triangles.Count > value) { triangles.RemoveRange(value, triangles.Count - value); descriptors.RemoveRange(value, descriptors.Count - value); }
            }
        }

        public Bounds bounds
        {
            get
            {
                if (vertices.Length == 0) return new Bounds();
                var b = new Bounds(vertices[0], Vector3.zero);
                foreach (var v in vertices) b.Encapsulate(v);
                return b;
            }
        }

        /// <summary>
        /// The bounds flag is ignored, since bounds are worked out again on each read, and indices
        /// are not checked against the vertex count; Unity rejects indices that are out of range.
        /// </summary>
        public void SetTriangles(int[] triangles, int trianglesStart, int trianglesLength, int submesh, bool calculateBounds = true, int baseVertex = 0) =>
            this.triangles[submesh] = triangles.Skip(trianglesStart).Take(trianglesLength).Select(i => i + baseVertex).ToArray();

        /// <summary>
        /// The descriptor is only stored, and GetTriangles still returns what SetTriangles set; in
        /// Unity the descriptor redefines the submesh's index range.
        /// </summary>
        public void SetSubMesh(int index, SubMeshDescriptor desc) => descriptors[index] = desc;

        public int[] GetTriangles(int submesh) => triangles[submesh];
    }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material[] sharedMaterials { get; set; } = new Material[0];

        /// <summary>The world-space box around the object's mesh.</summary>
        public Bounds bounds
        {
            get
            {
                var mesh = GetComponent<MeshFilter>()?.mesh;
                var b = new Bounds(transform.position, Vector3.zero);
                if (mesh == null || mesh.vertices.Length == 0) return b;
                var local = mesh.bounds;
                b = new Bounds(transform.TransformPoint(local.min), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(new Vector3((i & 1) == 0 ? local.min.x : local.max.x, (i & 2) == 0 ? local.min.y : local.max.y, (i & 4) == 0 ? local.min.z : local.max.z)));
                return b;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        public static Shader Find(string name)
        {
            // Any name gives a shader, made and kept on first use; Unity returns null for a shader
            // it cannot find.
            if (!shaders.TryGetValue(name, out var shader)) shaders[name] = shader = new Shader { name = name };
            return shader;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly HashSet<string> keywords = new HashSet<string>();
        int queue = -1;

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            color = source.color;
            queue = source.queue;
            floats = new Dictionary<string, float>(source.floats);
            keywords = new HashSet<string>(source.keywords);
        }

        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;

        /// <summary>-1 falls back to the shader's queue, Geometry (2000).</summary>
        public int renderQueue { get => queue == -1 ? (int)RenderQueue.Geometry : queue; set => queue = value; }

        public void SetFloat(string name, float value) => floats[name] = value;
        public void SetInt(string name, int value) => floats[name] = value;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
    }
}

namespace UnityEngine.Rendering
{
    public struct SubMeshDescriptor
    {
        public int indexStart, indexCount;
        public MeshTopology topology;

        public SubMeshDescriptor(int indexStart, int indexCount, MeshTopology topology = MeshTopology.Triangles)
        {
            this.indexStart = indexStart;
            this.indexCount = indexCount;
            this.topology = topology;
        }
    }

    public enum BlendMode { Zero = 0, One = 1, SrcAlpha = 5, OneMinusSrcAlpha = 10 }

    public enum RenderQueue { Background = 1000, Geometry = 2000, AlphaTest = 2450, Transparent = 3000, Overlay = 4000 }

    public struct SphericalHarmonicsL2 { }
}
