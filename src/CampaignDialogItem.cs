/*
 * Holds one dialog line: speaker, localization key, optional voice clip, and an action that
 * CampaignDialog fires once the line's Delay has passed. GetDuration gives how long the line stays
 * up.
 */
using System;
using UnityEngine;

[Serializable]
public class CampaignDialogItem
{
    private const float DURATION_PER_CHARACTER = 0.1f;

    public float Duration;
    [SerializeField]
    public SpeakerType Speaker;
    [SerializeField]
    public AudioClip DialogAudio;
    [SerializeField]
    public CampaignActionTrigger ActionToTriggerOnDialog;
    [SerializeField]
    private bool _replaceForConsole;
    [SerializeField]
    private string _consoleMessage;
    [SerializeField]
    public AudioClip _consoleDialogAudio;
    [SerializeField]
    public float _consoleDuration;

    [SerializeField]
    public float Delay = 1f;
    /// <summary>
    /// When true, Duration is ignored and the time comes from the character count.
    /// </summary>
    public bool UsesDurationPerCharacter = true;
    [SerializeField]
    public string Message = string.Empty;

    public CampaignDialogItem(){}

    public CampaignDialogItem(SpeakerType speaker, string message, float delay, float duration, AudioClip dialogAudio)
    {
        Speaker = speaker;
        Message = Language.Get(message);
        Delay = delay;
        Duration = duration;
        DialogAudio = dialogAudio;
    }

    public float GetDuration()
    {
        if (UsesDurationPerCharacter)
        {
            // Takes 0.1 s per character of the translated text, with a minimum of 1.5 s. Twenty
            // characters give 2 s, and ten give 1.5 s.
            return Mathf.Clamp(Language.Get(Message).Length * DURATION_PER_CHARACTER, 1.5f, float.PositiveInfinity);
        }

        return Duration;
    }
}
