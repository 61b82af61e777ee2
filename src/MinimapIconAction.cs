/*
 * Places pulsing icon quads on the minimap above each reveal target, either through the general
 * RPC or, when bOnlyRevealForTriggeringOwner is set, only for the owner of the triggering unit. A
 * receiving client spawns one quad per target into aActualIconObjects. Update then scales the
 * quads by the curve, toggles them every fPulseInterval seconds, and destroys them once fPulseTime
 * has passed. With fPulseTime 0 they stay unchanged.
 */
using UnityEngine.Networking;
using UnityEngine;
using System.Collections.Generic;
using Photon.Pun;

public class MinimapIconAction : LevelAction
{
    [Header("Icon settings")]
    [Tooltip("size in worldspace")]
    public Vector3 vIconSize = new Vector3(5,5,5);
    [Tooltip("Texture to use as icon")]
    public Texture oTex;
    [Tooltip("Interval for the pulsating icon")]
    public float fPulseInterval = 0.5f;
    [Tooltip("List of objects to use as targets to show icon at")]
    public List<GameObject> iconRevealTargets;
    [Tooltip("Reveal only for the owner of the triggering entity")]
    public bool bOnlyRevealForTriggeringOwner = false;
    [Tooltip("Time to show the icon, a time of 0 means it stays up")]
    public float fPulseTime = 0;
    [Tooltip("Animation curve to manipulate icon size")]
    public AnimationCurve cIconSize = new AnimationCurve();

    protected float fPulseTimer = 0;

    protected List<GameObject> aActualIconObjects = new List<GameObject>();


    public override void DoAction(ITrigger trigger, bool instantSequence)
    {
        base.DoAction(trigger, instantSequence);

        if(bOnlyRevealForTriggeringOwner)
        {
            // In this mode the trigger has to be an IUnitTrigger; another trigger type throws
            // InvalidCastException, and a null trigger becomes null and is filtered by the next
            // check.
            IUnitTrigger unitTrigger = (IUnitTrigger)trigger;
            if(!Utility.IsNullOrDestroyed(unitTrigger))
            {
                if(unitTrigger.TriggeringUnit.HasOwner)
                {
                    // A unit without an owner produces no icon for anyone.
                    TargetCreateIcons(unitTrigger.TriggeringUnit.GetOwner().connectionToClient);
                }
            }
        }
        else
        {
            RpcCreateIcons();
        }
    }

    void TargetCreateIcons(WarpartyPlayer targetPlayer)
    {
        TargetRPC("PUNTargetCreateIcons", targetPlayer);
    }
    
    [PunRPC]
    protected void PUNTargetCreateIcons()
    {
        CreateIcons();
    }

    void RpcCreateIcons()
    {
        RPC("PUNRpcCreateIcons");
    }
    
    [PunRPC]
    protected void PUNRpcCreateIcons()
    {
        CreateIcons();
    }

    protected override void Update()
    {
        base.Update();

        if(fPulseTime > 0 && aActualIconObjects.Count > 0)
        {
            float fOldTimer = fPulseTimer;

            fPulseTimer += Time.deltaTime;

            foreach (GameObject oIcon in aActualIconObjects)
            {
                // The curve is sampled at the fraction of pulse time elapsed: with fPulseTime 2
                // and the timer at 0.5 it evaluates at 0.25.
                oIcon.transform.localScale = vIconSize * cIconSize.Evaluate(fPulseTimer / fPulseTime);

                // A drop in the remainder means the timer crossed an interval boundary. With
                // interval 0.5, an old value of 0.48 gives 0.48 and a new value of 0.51 gives
                // 0.01, so visibility flips.
                if(fOldTimer % fPulseInterval > fPulseTimer % fPulseInterval)
                {
                    oIcon.SetActive(!oIcon.activeSelf);
                }
            }

            // The timer is reset once the icons are removed, so icons made by a later trigger
            // on this instance get their full pulse time.
            if(fPulseTimer > fPulseTime)
            {
                // The list is emptied from the front before the timer resets, so the Count check
                // above stops the pulse until new icons are created.
                while (aActualIconObjects.Count > 0)
                {
                    GameObject oIcon= aActualIconObjects[0];
                    aActualIconObjects.RemoveAt(0);
                    GameObject.Destroy(oIcon);
                }
                fPulseTimer = 0;
            }
        }
    }

    void CreateIcons()
    {
        // Icons are local visuals, so a process that is not a client refuses to build them.
        if(!isClient)
        {
            Debug.LogWarning("Attempted to call CreateIcons on a non-client");
            return;
        }

        foreach (GameObject oGameObject in iconRevealTargets)
        {
            Vector3 spawnPos = oGameObject.transform.position;
            // The target's x and z are kept, but the height comes from the local player's
            // rendering manager so the quad sits at the minimap icon layer.
            spawnPos.y = WarpartyPlayer.Local.oRenderingManager.fActualMinimapIconHeight;
            GameObject oPulseGO = GameObject.Instantiate(WarpartySettings.oMinimapQuad, spawnPos, WarpartySettings.oMinimapQuad.transform.rotation);
            oPulseGO.name = "minimapIcon_"+name;
            oPulseGO.transform.SetParent(LevelGameState.Instance.MiniMapQuadParent.transform);
            oPulseGO.transform.localScale = vIconSize;
            // Each icon gets its own material, using oTex when set and the default icon texture
            // otherwise.
            Material newMat = new Material(WarpartySettings.oMinimapIconShader);
            newMat.SetTexture("_MainTex", oTex != null ? oTex : WarpartySettings.oDefaultMinimapIconTex);
            newMat.SetColor("_TeamColor", Color.white);
            oPulseGO.GetComponent<Renderer>().material = newMat;
            aActualIconObjects.Add(oPulseGO);
        }
    }
}
