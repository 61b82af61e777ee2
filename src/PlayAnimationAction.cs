/*
 * Fires a named animator trigger on a list of animators. After the base bookkeeping, the
 * server-side DoAction sends the RPC through the RPC helper, and each receiver sets the trigger on
 * every listed animator that has a parameter of that name.
 */
using UnityEngine.Networking;
using UnityEngine;
using System.Collections.Generic;
using Photon.Pun;

public class PlayAnimationAction : LevelAction
{
    [Header("Animation trigger settings")]
    [Tooltip("List of animators to trigger")]
    public List<Animator> aAnimatorTargets = new List<Animator>();
    [Tooltip("Name of the trigger")]
    public string sAnimTrigger = string.Empty;

    public override void DoAction(ITrigger trigger, bool instantSequence)
    {
        base.DoAction(trigger, instantSequence);

        // This can run with a null trigger, so the log line must tolerate it.
        if(enableDebugLogs)
        {
            Debug.Log("PlayAnimationAction DoAction() " + trigger?.GetType());
        }

        RpcPlayAnimation();
    }

    protected void RpcPlayAnimation()
    {
        RPC("PUNRpcPlayAnimation");
    }
    
    [PunRPC]
    protected void PUNRpcPlayAnimation()
    {
        foreach (Animator oAnimator in aAnimatorTargets)
        {
            if(oAnimator != null)
            {
                // Null entries and animators without the parameter are reported and skipped, so
                // one bad entry does not stop the rest from firing.
                if(oAnimator.ContainsParam(sAnimTrigger))
                {
                    oAnimator.SetTrigger(sAnimTrigger);
                }
                else
                {
                    OutputDebugLogwarning(oAnimator.name + " does not contain a parameter named " + sAnimTrigger);
                }
            }
            else
            {
                OutputDebugLogwarning("animator was null");
            }
        }
    }
}
