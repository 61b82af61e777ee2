// Stand-in for UnityEngine (Unity engine): Camera with a real perspective/orthographic projection from its transform (nothing is rendered).
using System;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, SolidColor = 2 }
	public enum RenderingPath { UsePlayerSettings = -1, Forward = 1 }
	[Flags] public enum DepthTextureMode { None = 0, Depth = 1 }

	public class Camera : Behaviour
	{
		public float fieldOfView { get; set; } = 60f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float nearClipPlane { get; set; } = 0.3f;
		public int cullingMask { get; set; } = -1;
		public float depth { get; set; }
		public RenderTexture targetTexture { get; set; }
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
		public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;
		public DepthTextureMode depthTextureMode { get; set; }
		public bool useOcclusionCulling { get; set; } = true;
		public bool allowHDR { get; set; } = true;
		public bool allowMSAA { get; set; } = true;
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

		float? m_Aspect;
		/// <summary>Width over height of the target (screen or render texture) unless set.</summary>
		public float aspect
		{
			get => m_Aspect ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f);
			set => m_Aspect = value;
		}

		int TargetWidth => targetTexture != null ? targetTexture.width : Screen.width;
		int TargetHeight => targetTexture != null ? targetTexture.height : Screen.height;
		public int pixelWidth => Mathf.Max(1, (int)(TargetWidth * rect.width));
		public int pixelHeight => Mathf.Max(1, (int)(TargetHeight * rect.height));
		public Rect pixelRect => new Rect(rect.x * TargetWidth, rect.y * TargetHeight, pixelWidth, pixelHeight);

		static Camera s_MainCache;
		static int s_MainFrame = -1;

		/// <summary>The first enabled camera tagged "MainCamera".</summary>
		public static Camera main
		{
			get
			{
				int frame = Time.frameCount;
				if (s_MainFrame == frame && s_MainCache != null && s_MainCache.isActiveAndEnabled) return s_MainCache;
				s_MainCache = null;
				foreach (var cam in Object.FindObjectsOfType<Camera>())
				{
					if (cam != null && cam.isActiveAndEnabled && cam.CompareTag("MainCamera")) { s_MainCache = cam; break; }
				}
				s_MainFrame = frame;
				return s_MainCache;
			}
		}

		#region projection
		float TanHalfFov => Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

		/// <summary>A point in camera space (x right, y up, z forward) to viewport (0..1, z = distance along the view axis).</summary>
		Vector3 CameraToViewport(Vector3 local)
		{
			float halfH = orthographic ? orthographicSize : local.z * TanHalfFov;
			float halfW = halfH * aspect;
			if (Mathf.Abs(halfH) < 1e-8f) return new Vector3(0.5f, 0.5f, local.z);
			return new Vector3(local.x / halfW * 0.5f + 0.5f, local.y / halfH * 0.5f + 0.5f, local.z);
		}

		Vector3 ViewportToCamera(Vector3 viewport)
		{
			float halfH = orthographic ? orthographicSize : viewport.z * TanHalfFov;
			float halfW = halfH * aspect;
			return new Vector3((viewport.x - 0.5f) * 2f * halfW, (viewport.y - 0.5f) * 2f * halfH, viewport.z);
		}

		Vector3 WorldToCamera(Vector3 world) => Quaternion.Inverse(transform.rotation) * (world - transform.position);
		Vector3 CameraToWorld(Vector3 local) => transform.position + transform.rotation * local;

		public Vector3 WorldToViewportPoint(Vector3 position) => CameraToViewport(WorldToCamera(position));

		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			var pr = pixelRect;
			return new Vector3(pr.x + position.x * pr.width, pr.y + position.y * pr.height, position.z);
		}
		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			var pr = pixelRect;
			return new Vector3((position.x - pr.x) / pr.width, (position.y - pr.y) / pr.height, position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));

		/// <summary>A ray from the near plane through the viewport point.</summary>
		public Ray ViewportPointToRay(Vector3 position)
		{
			Vector3 nearLocal = ViewportToCamera(new Vector3(position.x, position.y, nearClipPlane));
			Vector3 dirLocal = orthographic ? new Vector3(0f, 0f, 1f) : nearLocal.normalized;
			return new Ray(CameraToWorld(nearLocal), transform.rotation * dirLocal);
		}
		public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));

		#endregion
	}
}
