/*
 * A plane that fades its _ApertureColor from black to white while rising, holds, and after
 * StartFadeout sinks and fades back to black before destroying itself. Update adds frame time to
 * both timers and then runs the step for the current state.
 */
using UnityEngine;

public class FadingAperturePlane : MonoBehaviour
{
    /// <summary>
    /// FadeIn is the enum's default value, so a newly added component starts fading in.
    /// </summary>
    public enum EFadeState
    {
        FadeIn,
        Stable,
        FadeOut
    };

    #region Variables

    protected EFadeState eCurrentFadeState;

    /// <summary>
    /// How much time we've spent in the current fade state.
    /// </summary>
    protected float fTimeInCurrentState;
    /// <summary>
    /// How much time since we were first created.
    /// </summary>
    protected float fTimeSinceCreation;

    private Renderer m_renderer;
    #endregion
    #region Unity messages

    LocalGameSettings WarpartySettings
    {
        get
        {
            return Data.LocalGameSettings;
        }
    }

    public Renderer orenderer
    {
        get
        {
            if( m_renderer == null )
            {
                m_renderer = GetComponent<Renderer>();
            }
            return m_renderer;
        }
    }

    // Update is called once per frame
    void Update()
    {
        fTimeInCurrentState += Time.deltaTime;
        fTimeSinceCreation += Time.deltaTime;

        void FadeIn()
        {
            // The colour follows time since creation, clamped to 0..1, while the object rises one
            // unit per second.
            orenderer.material.SetColor( "_ApertureColor", Utility.slerpColor( Color.black, Color.white, Mathf.Clamp01( fTimeSinceCreation / WarpartySettings.fFogFadeInTime ) ) );
            transform.position += Vector3.up * Time.deltaTime;

            if( fTimeInCurrentState > WarpartySettings.fFogFadeInTime )
            {
                eCurrentFadeState = EFadeState.Stable;
                // Subtracting keeps the overshoot time in the new state instead of dropping it.
                fTimeInCurrentState -= WarpartySettings.fFogFadeInTime;
            }
        }

        void FadeOut()
        {
            // StartFadeout sets the timer to minus fFogFadeInTime. During that first stretch the
            // fade-in curve keeps going, then the colour runs from white to black over
            // fFogFadeOutTime. Example: fade-in 1 s and fade-out 2 s give 1 s on the fade-in
            // curve, 2 s to black, and removal 3 s after the call.
            if( fTimeInCurrentState < 0 )
            {
                orenderer.material.SetColor( "_ApertureColor", Utility.slerpColor( Color.black, Color.white, Mathf.Clamp01( fTimeSinceCreation / WarpartySettings.fFogFadeInTime ) ) );
            }
            else
            {
                orenderer.material.SetColor( "_ApertureColor", Utility.slerpColor( Color.white, Color.black, Mathf.Clamp01( fTimeInCurrentState / WarpartySettings.fFogFadeOutTime ) ) );
            }

            transform.position -= Vector3.up * Time.deltaTime;

            if( fTimeInCurrentState > WarpartySettings.fFogFadeOutTime )
            {
                Destroy(gameObject);
            }
        }

        switch( eCurrentFadeState )
        {
            case EFadeState.FadeIn:
                FadeIn();
                break;

            case EFadeState.Stable:
                break;

            case EFadeState.FadeOut:
                FadeOut();
                break;
        }
    }
    #endregion

    public void StartFadeout()
    {
        eCurrentFadeState = EFadeState.FadeOut;
        fTimeInCurrentState = - WarpartySettings.fFogFadeInTime;
    }
}
