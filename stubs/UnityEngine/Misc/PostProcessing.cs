// Stand-in for UnityEngine.PostProcessing (Post Processing Stack v1): the profile asset with its effect models, and the camera behaviour holding it.
using System;

namespace UnityEngine.PostProcessing
{
	[Serializable]
	public abstract class PostProcessingModel
	{
		[SerializeField] bool m_Enabled;

		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				m_Enabled = value;
				OnValidate();
			}
		}

		public abstract void Reset();
		public virtual void OnValidate() { }
	}

	[Serializable]
	public class DepthOfFieldModel : PostProcessingModel
	{
		public enum KernelSize { Small, Medium, Large, VeryLarge }

		[Serializable]
		public struct Settings
		{
			public float focusDistance;
			public float aperture;
			public float focalLength;
			public bool useCameraFov;
			public KernelSize kernelSize;

			public static Settings defaultSettings
			{
				get { return new Settings { focusDistance = 10f, aperture = 5.6f, focalLength = 50f, useCameraFov = false, kernelSize = KernelSize.Medium }; }
			}
		}

		[SerializeField] Settings m_Settings = Settings.defaultSettings;
		public Settings settings { get { return m_Settings; } set { m_Settings = value; } }
		public override void Reset() { m_Settings = Settings.defaultSettings; }
	}

	/// <summary>A post-processing profile: which effects are on and their settings (depth of field, the one the game's camera tunes).</summary>
	public class PostProcessingProfile : ScriptableObject
	{
	}

	/// <summary>Holds the camera's profile (nothing is drawn).</summary>
	public class PostProcessingBehaviour : MonoBehaviour
	{
		public PostProcessingProfile profile;
	}
}
