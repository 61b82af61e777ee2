// Stand-in for UnityEngine (Unity engine): Renderer family, MeshFilter, Mesh, Material and Shader (state only, nothing is drawn).
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public enum LineTextureMode { Tile = 1 }

	public class Shader : Object
	{
		/// <summary>A blank placeholder shader (what Resources.Load gives for art without a file).</summary>
		public Shader() { }

		static readonly Dictionary<string, Shader> s_Found = new Dictionary<string, Shader>();
		/// <summary>Stand-in: any name gives a placeholder shader with that name (the same instance per name).</summary>
		public static Shader Find(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			// Unity gives null for a shader it cannot find; here no name fails.
			if (!s_Found.TryGetValue(name, out var s) || s == null) s_Found[name] = s = new Shader { name = name };
			return s;
		}
		/// <summary>
		/// Fixed at 2000 for every shader; Unity reads each shader's own queue, for example 3000
		/// for transparent ones.
		/// </summary>
		public int renderQueue => 2000;
	}

	/// <summary>A material: a shader and named properties. A property counts as present once set (or for the usual _Color/_MainTex).</summary>
	public class Material : Object
	{
		readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
		readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
		readonly Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
		readonly HashSet<string> m_Keywords = new HashSet<string>();
		int m_RenderQueue = -1;

		/// <summary>A blank placeholder material (what Resources.Load gives for art without a file).</summary>
		public Material() { m_Colors["_Color"] = Color.white; }
		public Material(Shader shader) : this() { this.shader = shader; }
		public Material(Material source) : this() { if (source == null) throw new ArgumentNullException(nameof(source)); CopyFrom(source); name = source.name; }

		void CopyFrom(Material source)
		{
			shader = source.shader;
			foreach (var kv in source.m_Colors) m_Colors[kv.Key] = kv.Value;
			foreach (var kv in source.m_Floats) m_Floats[kv.Key] = kv.Value;
			foreach (var kv in source.m_Textures) m_Textures[kv.Key] = kv.Value;
			m_Keywords.UnionWith(source.m_Keywords);
			m_RenderQueue = source.m_RenderQueue;
		}

		public Shader shader { get; set; }
		public int renderQueue { get => m_RenderQueue >= 0 ? m_RenderQueue : (shader != null ? shader.renderQueue : 2000); set => m_RenderQueue = value; }
		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

		public bool HasProperty(string name) => name == "_Color" || name == "_MainTex" || m_Colors.ContainsKey(name) || m_Floats.ContainsKey(name) || m_Textures.ContainsKey(name);

		public void SetColor(string name, Color value) => m_Colors[name] = value;
		public Color GetColor(string name) => m_Colors.TryGetValue(name, out var c) ? c : Color.clear;

		public void SetFloat(string name, float value) => m_Floats[name] = value;

		public void SetTexture(string name, Texture value) => m_Textures[name] = value;
		public Texture GetTexture(string name) => m_Textures.TryGetValue(name, out var t) ? t : null;
	}

	/// <summary>Mesh data kept as given.</summary>
	public sealed class Mesh : Object
	{
		Vector3[] m_Vertices = Array.Empty<Vector3>();
		Vector3[] m_Normals = Array.Empty<Vector3>();
		Vector2[] m_Uv = Array.Empty<Vector2>();
		readonly List<int[]> m_SubMeshes = new List<int[]> { Array.Empty<int>() };
		Bounds m_Bounds;

		/// <summary>An empty mesh (also the blank placeholder that Resources.Load gives for art without a file).</summary>
		public Mesh() { }

		public Vector3[] vertices { get => (Vector3[])m_Vertices.Clone(); set { m_Vertices = value != null ? (Vector3[])value.Clone() : Array.Empty<Vector3>(); RecalculateBounds(); } }
		public Vector3[] normals { get => (Vector3[])m_Normals.Clone(); set => m_Normals = value != null ? (Vector3[])value.Clone() : Array.Empty<Vector3>(); }
		public Vector2[] uv { get => (Vector2[])m_Uv.Clone(); set => m_Uv = value != null ? (Vector2[])value.Clone() : Array.Empty<Vector2>(); }
		public int[] triangles
		{
			get
			{
				var all = new List<int>();
				foreach (var s in m_SubMeshes) all.AddRange(s);
				return all.ToArray();
			}
			// Indices are not checked against the vertex count; Unity rejects triangles that point
			// past the last vertex.
			set { m_SubMeshes.Clear(); m_SubMeshes.Add(value != null ? (int[])value.Clone() : Array.Empty<int>()); }
		}
		public int subMeshCount
		{
			get => m_SubMeshes.Count;
			set { while (m_SubMeshes.Count < value) m_SubMeshes.Add(Array.Empty<int>()); while (m_SubMeshes.Count > Math.Max(1, value)) m_SubMeshes.RemoveAt(m_SubMeshes.Count - 1); }
		}
		public Bounds bounds { get => m_Bounds; set => m_Bounds = value; }

		public void SetVertices(List<Vector3> inVertices) => vertices = inVertices?.ToArray();
		/// <summary>
		/// Only channel 0 is kept and other channels are dropped; Unity stores UV sets in its other
		/// channels too.
		/// </summary>
		public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) uv = uvs?.ToArray(); }
		public void SetTriangles(List<int> inTriangles, int submesh) => SetTriangles(inTriangles?.ToArray(), submesh);
		public void SetTriangles(int[] inTriangles, int submesh)
		{
			if (submesh < 0) throw new IndexOutOfRangeException("Invalid submesh index");
			if (submesh >= m_SubMeshes.Count) subMeshCount = submesh + 1;
			m_SubMeshes[submesh] = inTriangles != null ? (int[])inTriangles.Clone() : Array.Empty<int>();
		}
		public int[] GetTriangles(int submesh) => (int[])m_SubMeshes[submesh].Clone();

		public void Clear() { m_Vertices = Array.Empty<Vector3>(); m_Normals = Array.Empty<Vector3>(); m_Uv = Array.Empty<Vector2>();  m_SubMeshes.Clear(); m_SubMeshes.Add(Array.Empty<int>()); m_Bounds = default; }
		public void RecalculateBounds()
		{
			if (m_Vertices.Length == 0) { m_Bounds = default; return; }
			Vector3 min = m_Vertices[0], max = m_Vertices[0];
			foreach (var v in m_Vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
			m_Bounds = new Bounds((min + max) * 0.5f, max - min);
		}
	}

	public class MeshFilter : Component
	{
		Mesh m_Mesh;
		bool m_Instanced;

		public Mesh sharedMesh { get => m_Mesh; set { m_Mesh = value; m_Instanced = false; } }
		/// <summary>As in Unity: reading mesh gives this filter its own copy of the shared mesh.</summary>
		public Mesh mesh
		{
			get
			{
				if (m_Mesh != null && !m_Instanced)
				{
					var copy = new Mesh { name = m_Mesh.name + " Instance" };
					copy.vertices = m_Mesh.vertices; copy.normals = m_Mesh.normals; copy.uv = m_Mesh.uv;
					copy.subMeshCount = m_Mesh.subMeshCount;
					for (int i = 0; i < m_Mesh.subMeshCount; i++) copy.SetTriangles(m_Mesh.GetTriangles(i), i);
					copy.bounds = m_Mesh.bounds;
					m_Mesh = copy;
					m_Instanced = true;
				}
				else if (m_Mesh == null)
				{
					m_Mesh = new Mesh();
					m_Instanced = true;
				}
				return m_Mesh;
			}
			set { m_Mesh = value; m_Instanced = true; }
		}
	}

	/// <summary>A renderer's state. material/materials give this renderer its own copies of the shared materials, as in Unity.</summary>
	public class Renderer : Component
	{
		[SerializeField] bool m_Enabled = true;
		[SerializeField] Material[] m_Materials = Array.Empty<Material>();
		readonly HashSet<Material> m_Owned = new HashSet<Material>();

		public bool enabled { get => m_Enabled; set => m_Enabled = value; }
		public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
		public bool receiveShadows { get; set; } = true;
		public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
		public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;
		public int sortingLayerID { get; set; }

		public Material sharedMaterial
		{
			get => m_Materials.Length > 0 ? m_Materials[0] : null;
			set
			{
				if (m_Materials.Length == 0) m_Materials = new Material[1];
				m_Materials[0] = value;
			}
		}
		public Material[] sharedMaterials
		{
			get => (Material[])m_Materials.Clone();
			set => m_Materials = value != null ? (Material[])value.Clone() : Array.Empty<Material>();
		}

		Material Own(int i)
		{
			var m = m_Materials[i];
			if (m == null || m_Owned.Contains(m)) return m;
			var copy = new Material(m) { name = m.name + " (Instance)" };
			m_Materials[i] = copy;
			m_Owned.Add(copy);
			return copy;
		}

		/// <summary>This renderer's own copy of the first material (a renderer without materials gets a default one).</summary>
		public Material material
		{
			get
			{
				if (m_Materials.Length == 0)
				{
					var m = new Material(Shader.Find("Standard")) { name = "Default-Material (Instance)" };
					m_Materials = new[] { m };
					m_Owned.Add(m);
				}
				return Own(0);
			}
			set { sharedMaterial = value; if (value != null) m_Owned.Add(value); }
		}
		public Material[] materials
		{
			get
			{
				for (int i = 0; i < m_Materials.Length; i++) Own(i);
				return (Material[])m_Materials.Clone();
			}
			set
			{
				sharedMaterials = value;
				foreach (var m in m_Materials) if (m != null) m_Owned.Add(m);
			}
		}
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }
		public Transform[] bones { get; set; } = Array.Empty<Transform>();
	}

	public sealed class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
	}

	/// <summary>A line's points and look, kept.</summary>
	public sealed class LineRenderer : Renderer
	{
		// a new LineRenderer has two points, (0,0,0) and (0,0,1), as Unity's does
		Vector3[] m_Positions = { Vector3.zero, new Vector3(0f, 0f, 1f) };

		public int positionCount
		{
			get => m_Positions.Length;
			set { if (value < 0) value = 0; Array.Resize(ref m_Positions, value); }
		}
		public void SetPosition(int index, Vector3 position)
		{
			if (index < 0 || index >= m_Positions.Length) { Debug.LogError("LineRenderer.SetPosition index out of bounds!"); return; }
			m_Positions[index] = position;
		}
		public void SetPositions(Vector3[] positions)
		{
			if (positions == null) return;
			int n = Math.Min(positions.Length, m_Positions.Length);
			Array.Copy(positions, m_Positions, n);
		}
		public bool loop { get; set; }
		public float startWidth { get; set; } = 1f;
		public float endWidth { get; set; } = 1f;
		public Color startColor { get; set; } = Color.white;
		public Color endColor { get; set; } = Color.white;
		public LineTextureMode textureMode { get; set; }
	}
}
