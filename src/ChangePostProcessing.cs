/*
 * Switches this object's post-processing profile to the serialized simple profile when the saved
 * texture quality is SIMPLE, and switches back when it is not; Awake runs this once, and Execute
 * can be called again later.
 */
using UnityEngine;
using UnityEngine.PostProcessing;

public class ChangePostProcessing : MonoBehaviour
{
    [SerializeField]
    private PostProcessingProfile SimplePP;

    private PostProcessingProfile _originalPP;

    void Awake()
    {
        Execute();
    }

    public void Execute()
    {
        PostProcessingBehaviour behaviour = GetComponent<PostProcessingBehaviour>();

        if (behaviour != null && SimplePP != null)
        {
            if (SettingsSave.Instance != null && SettingsSave.Instance.currentTextureQuality == SettingsSave.GeneralQuality.SIMPLE && behaviour.profile != SimplePP)
            {
                // The previous profile is only remembered on a swap, so a later restore needs an
                // earlier SIMPLE pass.
                _originalPP = behaviour.profile;
                behaviour.profile = SimplePP;
            }
            else if (SettingsSave.Instance != null && SettingsSave.Instance.currentTextureQuality != SettingsSave.GeneralQuality.SIMPLE && behaviour.profile != _originalPP && _originalPP != null)
            {
                behaviour.profile = _originalPP;
            }
        }
    }
}
