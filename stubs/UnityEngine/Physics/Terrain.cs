// Stand-in for UnityEngine (Unity terrain): Terrain, TerrainData (size, heights, splat layers and alphamaps), TerrainCollider, SplatPrototype.
using System;
using System.Collections.Generic;
using UnityStandIn;

namespace UnityEngine
{
	/// <summary>Legacy splat layer description (texture and its tiling).</summary>
	public sealed class SplatPrototype
	{
		public Texture2D texture;
		public Texture2D normalMap;
		public Vector2 tileSize = new Vector2(15f, 15f);
		public Vector2 tileOffset = Vector2.zero;
		public Color specular = Color.white;
		public float metallic;
		public float smoothness;
	}

	/// <summary>
	/// Terrain data: its size, an optional heightmap (normalised heights, all 0 = flat at the terrain's y) and the
	/// splat alphamaps. A terrain without data gets a flat 1000 x 600 x 1000 one.
	/// </summary>
	public sealed class TerrainData : Object
	{
		public Vector3 size = new Vector3(1000f, 600f, 1000f);
		[SerializeField] int m_HeightmapResolution = 33;
		[SerializeField] int m_AlphamapResolution = 64;
		[SerializeField] float[] m_Heights;
		[SerializeField] SplatPrototype[] m_Splats = new SplatPrototype[0];
		[NonSerialized] float[,,] m_Alphamaps;
		[NonSerialized] bool m_HasHeights;

		public int heightmapResolution
		{
			get { return m_HeightmapResolution; }
			set
			{
				// Any value from 2 to 4097 is kept as given, unlike Unity, which keeps the
				// resolution to a power of two plus one.
				int r = Mathf.Clamp(value, 2, 4097);
				if (r == m_HeightmapResolution) return;
				m_HeightmapResolution = r;
				m_Heights = null;
				m_HasHeights = false;
			}
		}

		internal bool HasHeights
		{
			get
			{
				if (!m_HasHeights && m_Heights != null)
				{
					foreach (float h in m_Heights) if (h != 0f) { m_HasHeights = true; break; }
				}
				return m_HasHeights;
			}
		}

		float[] Heights
		{
			get
			{
				int n = m_HeightmapResolution * m_HeightmapResolution;
				if (m_Heights == null || m_Heights.Length != n) m_Heights = new float[n];
				return m_Heights;
			}
		}

		/// <summary>Bilinear height (world units above the terrain's y) at normalised coordinates.</summary>
		public float GetInterpolatedHeight(float x, float y)
		{
			if (!HasHeights) return 0f;
			int r = m_HeightmapResolution;
			float fx = Mathf.Clamp01(x) * (r - 1), fy = Mathf.Clamp01(y) * (r - 1);
			int x0 = Mathf.Min((int)fx, r - 2), y0 = Mathf.Min((int)fy, r - 2);
			float tx = fx - x0, ty = fy - y0;
			float[] h = Heights;
			float a = Mathf.Lerp(h[y0 * r + x0], h[y0 * r + x0 + 1], tx);
			float b = Mathf.Lerp(h[(y0 + 1) * r + x0], h[(y0 + 1) * r + x0 + 1], tx);
			return Mathf.Lerp(a, b, ty) * size.y;
		}

		public float[,] GetHeights(int xBase, int yBase, int width, int height)
		{
			var result = new float[height, width];
			int r = m_HeightmapResolution;
			float[] h = Heights;
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
					result[y, x] = h[Mathf.Clamp(yBase + y, 0, r - 1) * r + Mathf.Clamp(xBase + x, 0, r - 1)];
			return result;
		}

		public void SetHeights(int xBase, int yBase, float[,] heights)
		{
			int r = m_HeightmapResolution;
			float[] h = Heights;
			for (int y = 0; y < heights.GetLength(0); y++)
				for (int x = 0; x < heights.GetLength(1); x++)
				{
					int px = xBase + x, py = yBase + y;
					// Cells outside the heightmap are skipped here, unlike Unity, which throws for
					// an out-of-bounds region.
					if (px < 0 || py < 0 || px >= r || py >= r) continue;
					h[py * r + px] = Mathf.Clamp01(heights[y, x]);
				}
			m_HasHeights = false;
		}

		#region Splat maps
		public SplatPrototype[] splatPrototypes
		{
			get { return (SplatPrototype[])(m_Splats ?? new SplatPrototype[0]).Clone(); }
			set
			{
				m_Splats = value != null ? (SplatPrototype[])value.Clone() : new SplatPrototype[0];
				ResizeAlphamaps();
			}
		}

		public int alphamapLayers { get { return Math.Max(1, m_Splats != null ? m_Splats.Length : 0); } }

		public int alphamapResolution
		{
			get { return m_AlphamapResolution; }
			set
			{
				m_AlphamapResolution = Mathf.Clamp(value, 16, 2048);
				m_Alphamaps = null;
			}
		}

		public int alphamapWidth { get { return m_AlphamapResolution; } }
		public int alphamapHeight { get { return m_AlphamapResolution; } }

		float[,,] Alphamaps
		{
			get
			{
				if (m_Alphamaps == null) ResizeAlphamaps();
				return m_Alphamaps;
			}
		}

		void ResizeAlphamaps()
		{
			int r = m_AlphamapResolution, layers = alphamapLayers;
			var old = m_Alphamaps;
			if (old != null && old.GetLength(0) == r && old.GetLength(2) == layers) return;
			var a = new float[r, r, layers];
			for (int y = 0; y < r; y++)
				for (int x = 0; x < r; x++)
				{
					if (old != null && old.GetLength(0) == r)
					{
						for (int l = 0; l < Math.Min(layers, old.GetLength(2)); l++) a[y, x, l] = old[y, x, l];
					}
					else a[y, x, 0] = 1f;
				}
			m_Alphamaps = a;
		}

		public float[,,] GetAlphamaps(int x, int y, int width, int height)
		{
			float[,,] a = Alphamaps;
			int r = m_AlphamapResolution, layers = a.GetLength(2);
			if (width < 0 || height < 0 || x < 0 || y < 0 || x + width > r || y + height > r)
				throw new ArgumentException("Trying to access out-of-bounds terrain alphamap information.");
			var result = new float[height, width, layers];
			for (int yy = 0; yy < height; yy++)
				for (int xx = 0; xx < width; xx++)
					for (int l = 0; l < layers; l++)
						result[yy, xx, l] = a[y + yy, x + xx, l];
			return result;
		}

		public void SetAlphamaps(int x, int y, float[,,] map)
		{
			float[,,] a = Alphamaps;
			int r = m_AlphamapResolution, layers = a.GetLength(2);
			if (map.GetLength(2) != layers) throw new ArgumentException("Float array size wrong (layers should be " + layers + ")");
			for (int yy = 0; yy < map.GetLength(0); yy++)
				for (int xx = 0; xx < map.GetLength(1); xx++)
				{
					int px = x + xx, py = y + yy;
					// Cells outside the alphamap are skipped here, unlike Unity, which throws for
					// an out-of-bounds region.
					if (px < 0 || py < 0 || px >= r || py >= r) continue;
					for (int l = 0; l < layers; l++) a[py, px, l] = map[yy, xx, l];
				}
		}
		#endregion
	}

	public class Terrain : Behaviour
	{
		static readonly List<Terrain> s_All = new List<Terrain>();

		/// <summary>Never null: a terrain starts with its own flat data, which the scene file may replace.</summary>
		public TerrainData terrainData = new TerrainData { name = "TerrainData" };

		public Terrain()
		{
			s_All.Add(this);
		}

		internal static void ResetAll()
		{
			s_All.Clear();
		}

		static IEnumerable<Terrain> Live()
		{
			s_All.RemoveAll(t => t == null);
			foreach (Terrain t in s_All.ToArray())
				if (SceneLive.Active(t)) yield return t;
		}

		/// <summary>The first enabled terrain of the loaded scenes.</summary>
		public static Terrain activeTerrain
		{
			get
			{
				foreach (Terrain t in Live()) return t;
				return null;
			}
		}

		public static Terrain[] activeTerrains
		{
			get { return new List<Terrain>(Live()).ToArray(); }
		}

		public Vector3 GetPosition()
		{
			return transform.position;
		}

		/// <summary>Height at a world position, relative to the terrain's y (0 on a flat terrain).</summary>
		public float SampleHeight(Vector3 worldPosition)
		{
			TerrainData d = terrainData;
			Vector3 p = worldPosition - transform.position;
			float nx = d.size.x > 0f ? p.x / d.size.x : 0f;
			float nz = d.size.z > 0f ? p.z / d.size.z : 0f;
			return d.GetInterpolatedHeight(nx, nz);
		}
	}

	/// <summary>A heightfield collider: the terrain's surface (its y plus its heights) over its rectangle.</summary>
	public class TerrainCollider : Collider
	{
		/// <summary>Null means: the data of the Terrain on the same GameObject.</summary>
		public TerrainData terrainData;

		TerrainData Data
		{
			get
			{
				if ((object)terrainData != null) return terrainData;
				Terrain t = GetComponent<Terrain>();
				return t != null ? t.terrainData : null;
			}
		}

		internal override bool ShapeIsBoxLike { get { return true; } }

		bool Rect(out Vector3 origin, out Vector3 size, out TerrainData data)
		{
			origin = transform.position;
			data = Data;
			size = data != null ? data.size : Vector3.zero;
			return data != null && size.x > 0f && size.z > 0f;
		}

		float SurfaceY(Vector3 origin, Vector3 size, TerrainData data, float x, float z)
		{
			if (data == null || !data.HasHeights) return origin.y;
			return origin.y + data.GetInterpolatedHeight((x - origin.x) / size.x, (z - origin.z) / size.z);
		}

		bool InRect(Vector3 origin, Vector3 size, bool bounded, float x, float z, float margin)
		{
			if (!bounded) return true;
			return x >= origin.x - margin && x <= origin.x + size.x + margin && z >= origin.z - margin && z <= origin.z + size.z + margin;
		}

		internal override Bounds ComputeBounds()
		{
			Vector3 o, s;
			TerrainData d;
			if (!Rect(out o, out s, out d)) return new Bounds(o, new Vector3(1e6f, 0f, 1e6f));
			float top = d.HasHeights ? s.y : 0f;
			return new Bounds(o + new Vector3(s.x, top, s.z) * 0.5f, new Vector3(s.x, top, s.z));
		}

		internal override Vector3 ClosestPointOnShape(Vector3 p)
		{
			Vector3 o, s;
			TerrainData d;
			bool bounded = Rect(out o, out s, out d);
			Vector3 q = p;
			if (bounded)
			{
				q.x = Mathf.Clamp(q.x, o.x, o.x + s.x);
				q.z = Mathf.Clamp(q.z, o.z, o.z + s.z);
			}
			float h = SurfaceY(o, s, d, q.x, q.z);
			if (q.x == p.x && q.z == p.z && p.y <= h) return p;
			q.y = h;
			return q;
		}

		internal override bool CastShape(Vector3 origin, Vector3 dir, float max, float radius, out float dist, out Vector3 normal, out bool inside)
		{
			dist = 0f;
			normal = Vector3.up;
			inside = false;
			Vector3 o, s;
			TerrainData d;
			bool bounded = Rect(out o, out s, out d);
			float startY = SurfaceY(o, s, d, origin.x, origin.z);
			if (InRect(o, s, bounded, origin.x, origin.z, 0f) && origin.y - radius < startY)
			{
				// Below the surface: a ray passes (one-sided), a sphere touching it overlaps.
				if (radius > 0f && origin.y + radius >= startY)
				{
					inside = true;
					return true;
				}
				return false;
			}
			if (dir.y >= 0f) return false;

			if (d == null || !d.HasHeights)
			{
				float t = (origin.y - radius - o.y) / -dir.y;
				if (t < 0f || t > max) return false;
				Vector3 p = origin + dir * t;
				if (!InRect(o, s, bounded, p.x, p.z, 0f)) return false;
				dist = t;
				return true;
			}

			// Heightfield: march along the ray, then refine by bisection.
			float top = o.y + s.y;
			float t0 = 0f;
			if (origin.y - radius > top) t0 = (origin.y - radius - top) / -dir.y;
			float tEnd = Mathf.Min(max, (origin.y - radius - o.y) / -dir.y);
			if (t0 > tEnd) return false;
			float cell = Mathf.Max(0.05f, Mathf.Min(s.x, s.z) / d.heightmapResolution * 0.5f);
			int steps = Mathf.Clamp(Mathf.CeilToInt((tEnd - t0) / cell), 1, 8192);
			float step = (tEnd - t0) / steps;
			float prev = t0;
			for (int i = 1; i <= steps; i++)
			{
				float t = t0 + step * i;
				Vector3 p = origin + dir * t;
				if (InRect(o, s, true, p.x, p.z, 0f) && p.y - radius <= SurfaceY(o, s, d, p.x, p.z))
				{
					float lo = prev, hi = t;
					for (int k = 0; k < 20; k++)
					{
						float mid = (lo + hi) * 0.5f;
						Vector3 m = origin + dir * mid;
						if (m.y - radius <= SurfaceY(o, s, d, m.x, m.z)) hi = mid; else lo = mid;
					}
					dist = hi;
					Vector3 hp = origin + dir * hi;
					float e = cell;
					float hx = SurfaceY(o, s, d, hp.x + e, hp.z) - SurfaceY(o, s, d, hp.x - e, hp.z);
					float hz = SurfaceY(o, s, d, hp.x, hp.z + e) - SurfaceY(o, s, d, hp.x, hp.z - e);
					normal = new Vector3(-hx, 2f * e, -hz).normalized;
					return true;
				}
				prev = t;
			}
			return false;
		}
	}
}
