/*
 * Can trigger itself in Awake when selfActivateOnAwake is set, but only on the server, passing no
 * trigger. DoAction does the base bookkeeping and returns early for instant sequences.
 */
using UnityEngine.Networking;
using UnityEngine;

public class PlaySoundAction : LevelAction
{
    [Header("Play a sound at the gameobject location")]
    public bool selfActivateOnAwake;

    public string soundID = string.Empty;
    [Tooltip("if set to false it will play the sound on all network clients")]
    public bool localOnly = true;
    
    protected override void Awake()
    {
        if (selfActivateOnAwake)
        {
            if (!isServer)
            {
                Debug.LogError("Attemption to playsoundaction on the client for " + name);
            }
            else
            {
                // The trigger is null here, so anything reading it in DoAction must allow for
                // that.
                this.DoAction(null, false);
            }
        }
    }

    public override void DoAction(ITrigger trigger, bool instantSequence)
    {
        base.DoAction(trigger, instantSequence);

        if (instantSequence)
        {
            return;
        }
    }
}
