// Stand-in for UnityEngine.PostProcessing (Post Processing Stack v1): the profile asset and the camera behaviour holding it.

namespace UnityEngine.PostProcessing
{
	/// <summary>A post-processing profile asset (no effect settings are read).</summary>
	public class PostProcessingProfile : ScriptableObject
	{
	}

	/// <summary>Holds the camera's profile (nothing is drawn).</summary>
	public class PostProcessingBehaviour : MonoBehaviour
	{
		public PostProcessingProfile profile;
	}
}
