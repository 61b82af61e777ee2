/*
 * Provides the base for level actions. DoAction does nothing except log a warning unless it runs
 * on the server; there it marks the action as triggered and skips at once when an instant sequence
 * is requested. A skip records the current frame in a static shared by every action, raises
 * EventSkipped, and switches the action to instant mode. Update lets player 0's UICancel button
 * skip a triggered action once. The subclasses here call base.DoAction before their own work and
 * base.Update from their Update.
 */
using UnityEngine.Networking;
using UnityEngine;
using System.Collections.Generic;
using Rewired;

//the skipping logic is placed  in the base class because some lvl actions need to be skippable due to lag
public abstract class LevelAction : WarpartyNetworkBehaviour, IAction
{
    public bool enableDebugLogs = false;

    [HideInInspector] protected bool skipped = false;
    [HideInInspector] public bool triggered = false;
    [HideInInspector] public System.Action EventSkipped;

    [HideInInspector] protected bool instantSequence = false;

    /// <summary>
    /// This is static, so a skip by any action is visible through SkippedThisFrame for the rest of
    /// that frame only.
    /// </summary>
    protected static int skipFrameCount = 0;

    public static bool SkippedThisFrame
    {
        get
        {
            return LevelAction.skipFrameCount == Time.frameCount;
        }
    }

    virtual public void DoAction(ITrigger trigger, bool instantSequence = false)
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call DoAction on a non-master client");
            return;
        }


        triggered = true;
        this.instantSequence = instantSequence;
        // Skip sets instantSequence to true as well, so subclasses that run after this see the
        // action in instant mode.
        if(instantSequence)
        {
            Skip();
        }
        OutputDebugLog(GetType().ToString() + " - performing action now");
    }

    virtual public void RegisterTrigger(IComponentTrigger trigger, string icon)
    {

    }

    public virtual void RegisterTrigger(IComponentTrigger trigger, string[] icons)
    {
        // Each icon is forwarded to the single-icon overload, which does nothing unless a subclass
        // overrides it.
        for (int i = 0; i < icons.Length; ++i)
        {
            this.RegisterTrigger(trigger, icons[i]);
        }
    }

    public virtual List<TripwireError> CheckForErrors()
    {
        List<TripwireError> errors = new List<TripwireError>();

        return errors;
    }

    virtual public void Skip()
    {        
        skipped = true;
        instantSequence = true; //so that we don't run effects during skipping
        // This stamps the frame so SkippedThisFrame is true for any caller until the frame ends.
        LevelAction.skipFrameCount = Time.frameCount;
        if(EventSkipped != null)
        {
            EventSkipped();
        }
    }

    protected virtual void Update()
    {
        if (ReInput.isReady && ReInput.players.GetPlayer(0).GetButtonUp("UICancel"))
        {
            // The skipped flag limits the cancel button to one skip per action, and an action that
            // was never triggered ignores it.
            if (triggered && !skipped)
            {
                Skip();
            }
        }
    }

    protected void OutputDebugLog(string sOutput)
    {
    }

    protected void OutputDebugLogwarning(string sOutput)
    {
    }
}
