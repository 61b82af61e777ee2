// Stand-in for Cinemachine (Unity Cinemachine package): virtual cameras and brain as holders, the Timeline shot asset and mixer, the Vector3 extensions. The project's own Cinemachine files declare CinemachineShotPlayable, CinemachineTrack and the Quaternion/Rect extensions; they are left out here.

using UnityEngine;
using UnityEngine.Playables;

namespace Cinemachine
{
	/// <summary>A virtual camera: a priority and targets; the brain shows the live one of highest priority.</summary>
	public abstract class CinemachineVirtualCameraBase : MonoBehaviour
	{
		public int m_Priority = 10;

		public string Name { get { return name; } }
		public virtual string Description { get { return ""; } }
		public int Priority { get { return m_Priority; } set { m_Priority = value; } }
	}

	/// <summary>On the camera: the active virtual camera is the enabled one with the highest priority; the camera follows its transform.</summary>
	public class CinemachineBrain : MonoBehaviour
	{
		public CinemachineVirtualCameraBase ActiveVirtualCamera
		{
			get
			{
				CinemachineVirtualCameraBase best = null;
				foreach (CinemachineVirtualCameraBase v in FindObjectsOfType<CinemachineVirtualCameraBase>())
					if (v.isActiveAndEnabled && (best == null || v.Priority > best.Priority)) best = v;
				return best;
			}
		}

		void LateUpdate()
		{
			CinemachineVirtualCameraBase v = ActiveVirtualCamera;
			if (v == null) return;
			transform.position = v.transform.position;
			transform.rotation = v.transform.rotation;
		}
	}
}

namespace Cinemachine.Timeline
{
	/// <summary>A Timeline clip asset naming the virtual camera to show.</summary>
	public sealed class CinemachineShot : PlayableAsset
	{
		public ExposedReference<CinemachineVirtualCameraBase> VirtualCamera;
	}

	/// <summary>The track mixer behaviour (in the package it blends the shots; here it holds nothing).</summary>
	public sealed class CinemachineMixer : PlayableBehaviour
	{
	}
}

namespace Cinemachine.Utility
{
	/// <summary>Vector3 helpers used by the project's Cinemachine extensions.</summary>
	public static class UnityVectorExtensions
	{
		public const float Epsilon = 0.0001f;

		public static bool AlmostZero(this Vector3 v)
		{
			return v.sqrMagnitude < Epsilon * Epsilon;
		}

		public static Vector3 ProjectOntoPlane(this Vector3 vector, Vector3 planeNormal)
		{
			return vector - Vector3.Dot(vector, planeNormal) * planeNormal;
		}

		/// <summary>Angle in degrees from v1 to v2 around up, signed by the turn's direction.</summary>
		public static float SignedAngle(this Vector3 v1, Vector3 v2, Vector3 up)
		{
			float angle = Angle(v1, v2);
			if (Mathf.Sign(Vector3.Dot(up, Vector3.Cross(v1, v2))) < 0f) return -angle;
			return angle;
		}

		public static float Angle(Vector3 v1, Vector3 v2)
		{
			v1.Normalize();
			v2.Normalize();
			return Mathf.Atan2((v1 - v2).magnitude, (v1 + v2).magnitude) * Mathf.Rad2Deg * 2f;
		}
	}
}
