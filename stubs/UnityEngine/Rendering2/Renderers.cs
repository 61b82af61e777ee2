// Stand-in for UnityEngine (Unity engine): Renderer family, MeshFilter, Mesh, Material, Shader, MaterialPropertyBlock (state only, nothing is drawn).
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public enum LineTextureMode { Stretch = 0, Tile = 1, DistributePerSegment = 2, RepeatPerSegment = 3 }
	public enum LineAlignment { View = 0, TransformZ = 1, Local = 1 }
	public enum SpriteDrawMode { Simple = 0, Sliced = 1, Tiled = 2 }
	public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

	public class Shader : Object
	{
		/// <summary>A blank placeholder shader (what Resources.Load gives for art without a file).</summary>
		public Shader() { }

		static readonly Dictionary<string, Shader> s_Found = new Dictionary<string, Shader>();
		/// <summary>Stand-in: any name gives a placeholder shader with that name (the same instance per name).</summary>
		public static Shader Find(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			if (!s_Found.TryGetValue(name, out var s) || s == null) s_Found[name] = s = new Shader { name = name };
			return s;
		}
		public static int PropertyToID(string name) => MaterialPropertyIds.Get(name);
		public bool isSupported => true;
		public int renderQueue => 2000;
		public static void SetGlobalFloat(string name, float value) => s_GlobalFloats[name] = value;
		public static void SetGlobalColor(string name, Color value) => s_GlobalColors[name] = value;
		public static void SetGlobalTexture(string name, Texture value) => s_GlobalTextures[name] = value;
		public static float GetGlobalFloat(string name) => s_GlobalFloats.TryGetValue(name, out var v) ? v : 0f;
		public static Color GetGlobalColor(string name) => s_GlobalColors.TryGetValue(name, out var v) ? v : Color.clear;
		static readonly Dictionary<string, float> s_GlobalFloats = new Dictionary<string, float>();
		static readonly Dictionary<string, Color> s_GlobalColors = new Dictionary<string, Color>();
		static readonly Dictionary<string, Texture> s_GlobalTextures = new Dictionary<string, Texture>();
	}

	internal static class MaterialPropertyIds
	{
		static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
		static readonly List<string> s_Names = new List<string>();
		internal static int Get(string name)
		{
			lock (s_Ids)
			{
				if (!s_Ids.TryGetValue(name, out int id)) { id = s_Names.Count + 1; s_Ids[name] = id; s_Names.Add(name); }
				return id;
			}
		}
		internal static string Name(int id) { lock (s_Ids) return id >= 1 && id <= s_Names.Count ? s_Names[id - 1] : "#" + id; }
	}

	/// <summary>A material: a shader and named properties. A property counts as present once set (or for the usual _Color/_MainTex).</summary>
	public class Material : Object
	{
		readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
		readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
		readonly Dictionary<string, Vector4> m_Vectors = new Dictionary<string, Vector4>();
		readonly Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
		readonly Dictionary<string, Vector2> m_Offsets = new Dictionary<string, Vector2>();
		readonly Dictionary<string, Vector2> m_Scales = new Dictionary<string, Vector2>();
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
			foreach (var kv in source.m_Vectors) m_Vectors[kv.Key] = kv.Value;
			foreach (var kv in source.m_Textures) m_Textures[kv.Key] = kv.Value;
			foreach (var kv in source.m_Offsets) m_Offsets[kv.Key] = kv.Value;
			foreach (var kv in source.m_Scales) m_Scales[kv.Key] = kv.Value;
			m_Keywords.UnionWith(source.m_Keywords);
			m_RenderQueue = source.m_RenderQueue;
		}
		public void CopyPropertiesFromMaterial(Material mat) { if (mat != null) CopyFrom(mat); }

		public Shader shader { get; set; }
		public int renderQueue { get => m_RenderQueue >= 0 ? m_RenderQueue : (shader != null ? shader.renderQueue : 2000); set => m_RenderQueue = value; }
		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
		public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
		public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }
		public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }
		public string[] shaderKeywords { get => new List<string>(m_Keywords).ToArray(); set { m_Keywords.Clear(); if (value != null) m_Keywords.UnionWith(value); } }
		public bool enableInstancing { get; set; }
		public int passCount => 1;

		public bool HasProperty(string name) => name == "_Color" || name == "_MainTex" || m_Colors.ContainsKey(name) || m_Floats.ContainsKey(name) || m_Vectors.ContainsKey(name) || m_Textures.ContainsKey(name);
		public bool HasProperty(int nameID) => HasProperty(MaterialPropertyIds.Name(nameID));

		public void SetColor(string name, Color value) => m_Colors[name] = value;
		public void SetColor(int nameID, Color value) => SetColor(MaterialPropertyIds.Name(nameID), value);
		public Color GetColor(string name) => m_Colors.TryGetValue(name, out var c) ? c : (m_Vectors.TryGetValue(name, out var v) ? new Color(v.x, v.y, v.z, v.w) : Color.clear);
		public Color GetColor(int nameID) => GetColor(MaterialPropertyIds.Name(nameID));

		public void SetFloat(string name, float value) => m_Floats[name] = value;
		public void SetFloat(int nameID, float value) => SetFloat(MaterialPropertyIds.Name(nameID), value);
		public float GetFloat(string name) => m_Floats.TryGetValue(name, out var f) ? f : 0f;
		public float GetFloat(int nameID) => GetFloat(MaterialPropertyIds.Name(nameID));
		public void SetInt(string name, int value) => SetFloat(name, value);
		public void SetInt(int nameID, int value) => SetFloat(nameID, value);
		public int GetInt(string name) => (int)GetFloat(name);
		public int GetInt(int nameID) => (int)GetFloat(nameID);

		public void SetVector(string name, Vector4 value) => m_Vectors[name] = value;
		public void SetVector(int nameID, Vector4 value) => SetVector(MaterialPropertyIds.Name(nameID), value);
		public Vector4 GetVector(string name) => m_Vectors.TryGetValue(name, out var v) ? v : (m_Colors.TryGetValue(name, out var c) ? new Vector4(c.r, c.g, c.b, c.a) : Vector4.zero);
		public Vector4 GetVector(int nameID) => GetVector(MaterialPropertyIds.Name(nameID));

		public void SetTexture(string name, Texture value) => m_Textures[name] = value;
		public void SetTexture(int nameID, Texture value) => SetTexture(MaterialPropertyIds.Name(nameID), value);
		public Texture GetTexture(string name) => m_Textures.TryGetValue(name, out var t) ? t : null;
		public Texture GetTexture(int nameID) => GetTexture(MaterialPropertyIds.Name(nameID));
		public void SetTextureOffset(string name, Vector2 value) => m_Offsets[name] = value;
		public Vector2 GetTextureOffset(string name) => m_Offsets.TryGetValue(name, out var v) ? v : Vector2.zero;
		public void SetTextureScale(string name, Vector2 value) => m_Scales[name] = value;
		public Vector2 GetTextureScale(string name) => m_Scales.TryGetValue(name, out var v) ? v : Vector2.one;

		public void EnableKeyword(string keyword) => m_Keywords.Add(keyword);
		public void DisableKeyword(string keyword) => m_Keywords.Remove(keyword);
		public bool IsKeywordEnabled(string keyword) => m_Keywords.Contains(keyword);
		public void SetOverrideTag(string tag, string val) { }
		public bool SetPass(int pass) => true;

		/// <summary>Interpolates the colours and floats that both materials hold.</summary>
		public void Lerp(Material start, Material end, float t)
		{
			foreach (var kv in start.m_Colors) if (end.m_Colors.TryGetValue(kv.Key, out var e)) m_Colors[kv.Key] = Color.Lerp(kv.Value, e, t);
			foreach (var kv in start.m_Floats) if (end.m_Floats.TryGetValue(kv.Key, out var e)) m_Floats[kv.Key] = Mathf.Lerp(kv.Value, e, t);
		}
	}

	public sealed class MaterialPropertyBlock
	{
		readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
		readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
		readonly Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
		readonly Dictionary<string, Vector4> m_Vectors = new Dictionary<string, Vector4>();

		public bool isEmpty => m_Colors.Count + m_Floats.Count + m_Textures.Count + m_Vectors.Count == 0;
		public void Clear() { m_Colors.Clear(); m_Floats.Clear(); m_Textures.Clear(); m_Vectors.Clear(); }
		public void SetColor(string name, Color value) => m_Colors[name] = value;
		public void SetColor(int nameID, Color value) => SetColor(MaterialPropertyIds.Name(nameID), value);
		public Color GetColor(string name) => m_Colors.TryGetValue(name, out var c) ? c : Color.clear;
		public void SetFloat(string name, float value) => m_Floats[name] = value;
		public void SetFloat(int nameID, float value) => SetFloat(MaterialPropertyIds.Name(nameID), value);
		public float GetFloat(string name) => m_Floats.TryGetValue(name, out var f) ? f : 0f;
		public void SetTexture(string name, Texture value) => m_Textures[name] = value;
		public Texture GetTexture(string name) => m_Textures.TryGetValue(name, out var t) ? t : null;
		public void SetVector(string name, Vector4 value) => m_Vectors[name] = value;
		public Vector4 GetVector(string name) => m_Vectors.TryGetValue(name, out var v) ? v : Vector4.zero;

		internal void CopyTo(MaterialPropertyBlock other)
		{
			other.Clear();
			foreach (var kv in m_Colors) other.m_Colors[kv.Key] = kv.Value;
			foreach (var kv in m_Floats) other.m_Floats[kv.Key] = kv.Value;
			foreach (var kv in m_Textures) other.m_Textures[kv.Key] = kv.Value;
			foreach (var kv in m_Vectors) other.m_Vectors[kv.Key] = kv.Value;
		}
	}

	/// <summary>Mesh data kept as given.</summary>
	public sealed class Mesh : Object
	{
		Vector3[] m_Vertices = Array.Empty<Vector3>();
		Vector3[] m_Normals = Array.Empty<Vector3>();
		Vector2[] m_Uv = Array.Empty<Vector2>();
		Color[] m_Colors = Array.Empty<Color>();
		readonly List<int[]> m_SubMeshes = new List<int[]> { Array.Empty<int>() };
		Bounds m_Bounds;

		/// <summary>An empty mesh (also the blank placeholder that Resources.Load gives for art without a file).</summary>
		public Mesh() { }

		public Vector3[] vertices { get => (Vector3[])m_Vertices.Clone(); set { m_Vertices = value != null ? (Vector3[])value.Clone() : Array.Empty<Vector3>(); RecalculateBounds(); } }
		public Vector3[] normals { get => (Vector3[])m_Normals.Clone(); set => m_Normals = value != null ? (Vector3[])value.Clone() : Array.Empty<Vector3>(); }
		public Vector2[] uv { get => (Vector2[])m_Uv.Clone(); set => m_Uv = value != null ? (Vector2[])value.Clone() : Array.Empty<Vector2>(); }
		public Color[] colors { get => (Color[])m_Colors.Clone(); set => m_Colors = value != null ? (Color[])value.Clone() : Array.Empty<Color>(); }
		public int[] triangles
		{
			get
			{
				var all = new List<int>();
				foreach (var s in m_SubMeshes) all.AddRange(s);
				return all.ToArray();
			}
			set { m_SubMeshes.Clear(); m_SubMeshes.Add(value != null ? (int[])value.Clone() : Array.Empty<int>()); }
		}
		public int vertexCount => m_Vertices.Length;
		public int subMeshCount
		{
			get => m_SubMeshes.Count;
			set { while (m_SubMeshes.Count < value) m_SubMeshes.Add(Array.Empty<int>()); while (m_SubMeshes.Count > Math.Max(1, value)) m_SubMeshes.RemoveAt(m_SubMeshes.Count - 1); }
		}
		public Bounds bounds { get => m_Bounds; set => m_Bounds = value; }
		public bool isReadable => true;

		public void SetVertices(List<Vector3> inVertices) => vertices = inVertices?.ToArray();
		public void SetVertices(Vector3[] inVertices) => vertices = inVertices;
		public void SetNormals(List<Vector3> inNormals) => normals = inNormals?.ToArray();
		public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) uv = uvs?.ToArray(); }
		public void SetUVs(int channel, Vector2[] uvs) { if (channel == 0) uv = uvs; }
		public void SetColors(List<Color> inColors) => colors = inColors?.ToArray();
		public void SetTriangles(List<int> inTriangles, int submesh) => SetTriangles(inTriangles?.ToArray(), submesh);
		public void SetTriangles(int[] inTriangles, int submesh)
		{
			if (submesh < 0) throw new IndexOutOfRangeException("Invalid submesh index");
			if (submesh >= m_SubMeshes.Count) subMeshCount = submesh + 1;
			m_SubMeshes[submesh] = inTriangles != null ? (int[])inTriangles.Clone() : Array.Empty<int>();
		}
		public void SetTriangles(List<int> inTriangles, int submesh, bool calculateBounds) => SetTriangles(inTriangles, submesh);
		public void SetTriangles(int[] inTriangles, int submesh, bool calculateBounds) => SetTriangles(inTriangles, submesh);
		public int[] GetTriangles(int submesh) => (int[])m_SubMeshes[submesh].Clone();
		public void GetVertices(List<Vector3> vertices) { vertices.Clear(); vertices.AddRange(m_Vertices); }

		public void Clear() { m_Vertices = Array.Empty<Vector3>(); m_Normals = Array.Empty<Vector3>(); m_Uv = Array.Empty<Vector2>(); m_Colors = Array.Empty<Color>(); m_SubMeshes.Clear(); m_SubMeshes.Add(Array.Empty<int>()); m_Bounds = default; }
		public void Clear(bool keepVertexLayout) => Clear();
		public void RecalculateBounds()
		{
			if (m_Vertices.Length == 0) { m_Bounds = default; return; }
			Vector3 min = m_Vertices[0], max = m_Vertices[0];
			foreach (var v in m_Vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
			m_Bounds = new Bounds((min + max) * 0.5f, max - min);
		}
		/// <summary>Flat normals per triangle, averaged per vertex.</summary>
		public void RecalculateNormals()
		{
			var n = new Vector3[m_Vertices.Length];
			var tris = triangles;
			for (int i = 0; i + 2 < tris.Length; i += 3)
			{
				Vector3 a = m_Vertices[tris[i]], b = m_Vertices[tris[i + 1]], c = m_Vertices[tris[i + 2]];
				Vector3 f = Vector3.Cross(b - a, c - a);
				n[tris[i]] += f; n[tris[i + 1]] += f; n[tris[i + 2]] += f;
			}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
			m_Normals = n;
		}
		public void RecalculateTangents() { }
		public void MarkDynamic() { }
		public void UploadMeshData(bool markNoLongerReadable) { }
		public void Optimize() { }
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
					copy.vertices = m_Mesh.vertices; copy.normals = m_Mesh.normals; copy.uv = m_Mesh.uv; copy.colors = m_Mesh.colors;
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
		MaterialPropertyBlock m_Block;

		public bool enabled { get => m_Enabled; set => m_Enabled = value; }
		public bool isVisible => m_Enabled && gameObject != null && gameObject.activeInHierarchy;
		public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
		public bool receiveShadows { get; set; } = true;
		public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
		public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;
		public int sortingLayerID { get; set; }
		public string sortingLayerName { get; set; } = "Default";
		public int sortingOrder { get; set; }
		public int lightmapIndex { get; set; } = -1;
		public uint renderingLayerMask { get; set; } = 1;
		public bool allowOcclusionWhenDynamic { get; set; } = true;
		public Transform probeAnchor { get; set; }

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

		public Material material
		{
			get => m_Materials.Length > 0 ? Own(0) : null;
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
		public void GetSharedMaterials(List<Material> m) { m.Clear(); m.AddRange(m_Materials); }
		public void GetMaterials(List<Material> m) { m.Clear(); m.AddRange(materials); }

		public void SetPropertyBlock(MaterialPropertyBlock properties)
		{
			if (properties == null) { m_Block = null; return; }
			m_Block ??= new MaterialPropertyBlock();
			properties.CopyTo(m_Block);
		}
		public void GetPropertyBlock(MaterialPropertyBlock dest)
		{
			if (m_Block != null) m_Block.CopyTo(dest);
			else dest.Clear();
		}
		public bool HasPropertyBlock() => m_Block != null && !m_Block.isEmpty;

		/// <summary>World bounds: the mesh bounds (if any) placed by the transform, else a unit box scaled by the transform.</summary>
		public virtual Bounds bounds
		{
			get
			{
				var t = transform;
				if (t == null) return default;
				Bounds local = LocalBoundsInternal();
				Vector3 s = t.lossyScale;
				Vector3 size = new Vector3(Mathf.Abs(local.size.x * s.x), Mathf.Abs(local.size.y * s.y), Mathf.Abs(local.size.z * s.z));
				return new Bounds(t.TransformPoint(local.center), size);
			}
		}
		public Bounds localBounds { get => LocalBoundsInternal(); set { } }

		internal virtual Bounds LocalBoundsInternal()
		{
			var mf = gameObject != null ? gameObject.GetComponent<MeshFilter>() : null;
			if (mf != null && mf.sharedMesh != null && mf.sharedMesh.vertexCount > 0) return mf.sharedMesh.bounds;
			return new Bounds(Vector3.zero, Vector3.one);
		}
	}

	public class MeshRenderer : Renderer
	{
		public Mesh additionalVertexStreams { get; set; }
	}

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }
		public Transform[] bones { get; set; } = Array.Empty<Transform>();
		public Transform rootBone { get; set; }
		public bool updateWhenOffscreen { get; set; }
		public SkinQuality quality { get; set; }
		readonly Dictionary<int, float> m_Weights = new Dictionary<int, float>();
		public float GetBlendShapeWeight(int index) => m_Weights.TryGetValue(index, out var w) ? w : 0f;
		public void SetBlendShapeWeight(int index, float value) => m_Weights[index] = value;
		public void BakeMesh(Mesh mesh)
		{
			if (mesh == null || sharedMesh == null) return;
			mesh.Clear();
			mesh.vertices = sharedMesh.vertices; mesh.normals = sharedMesh.normals; mesh.uv = sharedMesh.uv;
			mesh.subMeshCount = sharedMesh.subMeshCount;
			for (int i = 0; i < sharedMesh.subMeshCount; i++) mesh.SetTriangles(sharedMesh.GetTriangles(i), i);
		}
		internal override Bounds LocalBoundsInternal()
		{
			if (sharedMesh != null && sharedMesh.vertexCount > 0) return sharedMesh.bounds;
			return base.LocalBoundsInternal();
		}
	}

	public enum SkinQuality { Auto = 0, Bone1 = 1, Bone2 = 2, Bone4 = 4 }

	public sealed class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
		public bool flipX { get; set; }
		public bool flipY { get; set; }
		public SpriteDrawMode drawMode { get; set; }
		public Vector2 size { get; set; } = Vector2.one;
		internal override Bounds LocalBoundsInternal() => sprite != null ? sprite.bounds : base.LocalBoundsInternal();
	}

	/// <summary>A line's points and look, kept.</summary>
	public sealed class LineRenderer : Renderer
	{
		Vector3[] m_Positions = Array.Empty<Vector3>();

		public int positionCount
		{
			get => m_Positions.Length;
			set { if (value < 0) value = 0; Array.Resize(ref m_Positions, value); }
		}
		[Obsolete] public int numPositions { get => positionCount; set => positionCount = value; }
		public void SetVertexCount(int count) => positionCount = count;
		public void SetPosition(int index, Vector3 position)
		{
			if (index < 0 || index >= m_Positions.Length) throw new ArgumentOutOfRangeException(nameof(index), "Index out of bounds of the line's positions.");
			m_Positions[index] = position;
		}
		public Vector3 GetPosition(int index) => m_Positions[index];
		public void SetPositions(Vector3[] positions)
		{
			if (positions == null) return;
			int n = Math.Min(positions.Length, m_Positions.Length);
			Array.Copy(positions, m_Positions, n);
		}
		public int GetPositions(Vector3[] positions)
		{
			int n = Math.Min(positions.Length, m_Positions.Length);
			Array.Copy(m_Positions, positions, n);
			return n;
		}

		public bool useWorldSpace { get; set; } = true;
		public bool loop { get; set; }
		public float startWidth { get; set; } = 1f;
		public float endWidth { get; set; } = 1f;
		public float widthMultiplier { get; set; } = 1f;
		public Color startColor { get; set; } = Color.white;
		public Color endColor { get; set; } = Color.white;
		public Gradient colorGradient { get; set; } = new Gradient();
		public LineTextureMode textureMode { get; set; }
		public LineAlignment alignment { get; set; }
		public int numCornerVertices { get; set; }
		public int numCapVertices { get; set; }
		public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
		public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
	}

	public sealed class TrailRenderer : Renderer
	{
		public float time { get; set; } = 5f;
		public float startWidth { get; set; } = 1f;
		public float endWidth { get; set; } = 1f;
		public Color startColor { get; set; } = Color.white;
		public Color endColor { get; set; } = Color.white;
		public bool emitting { get; set; } = true;
		public bool autodestruct { get; set; }
		public float minVertexDistance { get; set; } = 0.1f;
		public int positionCount => 0;
		public void Clear() { }
	}
}
