// Stand-in for UnityEngine.PostProcessing (Post Processing Stack v1): the profile asset with its effect models, and the camera behaviour holding it.

namespace UnityEngine.PostProcessing
{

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
