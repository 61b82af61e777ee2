/*
 * Runs a networked capture point that players take by keeping their entities inside its trigger.
 * On the server, trigger callbacks group entities by owning player in _teams, and ServerSideUpdate
 * checks ownerless protectors, presence and contests. It then advances the state machine and moves
 * TransitionValue between 0 and 1. Capture state, owner and the two player IDs go to clients
 * through setter/RPC pairs, and TransitionValue is streamed by OnPhotonSerializeView. Every client
 * turns these into bar fill, emissive colour, particles, animator triggers and minimap colour.
 * While captured, the server spawns a vision entity for the owner, raises the static capture/lost
 * events and grants power on a timer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using ExitGames.Client.Photon;
using System;
using TMPro;
using UnityEngine.UI;
using System.Linq;
using static UnityEngine.EventSystems.EventTrigger;

public class ShrineCaptureLogic : BaseEntityComponent
{
    #region Events

    /// <summary>
    /// Static, so one pair of events is shared by every shrine; both are invoked with the shrine
    /// and its CurrentOwner, and OnDestroy on any shrine removes all listeners from both.
    /// </summary>
    public static EventShrineCapturedNotify NotifyWhenShrineIsCaptured = new EventShrineCapturedNotify();
    public static EventShrineCapturedNotify NotifyWhenShrineIsLost = new EventShrineCapturedNotify();
    #endregion

    private BoneTracker oMinimapIcon;
    public Vector3 vMinimapIconSize = new Vector3(5, 5, 5);
    public Color MinimapIconColor = Color.white;
    /// <summary>
    /// Colour the minimap icon goes back to when _isReturningToDefault is set.
    /// </summary>
    private Color _defaultMinimapIconColor = Color.white;
    public Texture2D oMinimapTexOverride = null;

    /// <summary>
    /// Last colour pushed to the UI component; ChangeMiniMapIcon compares against it so
    /// RefreshMinimapIcons only runs when the colour really changes.
    /// </summary>
    private Color _currentAssignedMinimapColor;
    #region Vars
    /// <summary>
    /// Template spawned at the shrine's position with this entity's rotation, owned by the
    /// capturing player, once the shrine reaches CS_Captured.
    /// </summary>
    public BaseEntity VisionEntity;
    public Color NeutralColor = Color.grey;
    /// <summary>
    /// Seconds for TransitionValue to travel the full 0 to 1 range; each frame adds or subtracts
    /// Time.deltaTime / CaptureTime, so CaptureTime 4 at 60 fps moves about 0.0042 per frame.
    /// </summary>
    public float CaptureTime = 1;
    /// <summary>
    /// Server-only presence table with one entry per owning player (matched by reference, not team
    /// id), holding that player's living entities currently inside the trigger; entries are never
    /// removed, only emptied.
    /// </summary>
    private List<TeamEntities> _teams = new List<TeamEntities>();
    public BaseEntity Entity;
    /// <summary>
    /// Ownerless AI enemies gathered by SetShrineProtectors; while any remain, ServerSideUpdate
    /// only prunes dead ones and skips the capture logic unless bIsInvalidToCapture is set.
    /// </summary>
    private List<BaseEntity> _assignedEntities = new List<BaseEntity>();
    /// <summary>
    /// Compared as a squared distance, so 15 means 225 against sqrMagnitude.
    /// </summary>
    public float MaxDistanceToAddAsProtector = 15f;
    [SerializeField]
    public UnityEngine.UI.Image captureBar;
    EntityUIComponent _uiComponent;
    #endregion
    #region Synced Stuff

    /// <summary>
    /// Neutral holds TransitionValue at 0, Capturing raises it, Returning lowers it, Captured holds
    /// it at 1; SetCaptureState snaps the value for Neutral and Captured.
    /// </summary>
    public enum CaptureState : int
    {
        CS_Neutral,
        CS_Capturing,
        CS_Returning,
        CS_Captured
    }

    /// <summary>
    /// Changed through SetCaptureState so the server broadcasts it; OnTriggerExit is the one place
    /// that assigns it directly.
    /// </summary>
    private CaptureState _captureState = CaptureState.CS_Neutral;
    private WarpartyPlayer _currentOwner;
    private float _transitionValue = 0;
    public List<ParticleSystem> ParticleSystem = new List<ParticleSystem>();
    public SkinnedMeshRenderer _skinnedMeshRenderer;
    public Animator _animator;
    string DeactivateTrigger = "DeactivateTrigger";
    string ActivateTrigger = "ActivateTrigger";

    /// <summary>
    /// Base interval in seconds between power grants while captured; HandleCaptureState scales it
    /// by _playersInTeamCounter when that is above 1.
    /// </summary>
    public float PowerIncreaseTime = 1f;

    /// <summary>
    /// First owner whose entity entered while this was null; used to reshow that owner's bar when
    /// the last protector dies, and cleared when that owner's entities are all gone.
    /// </summary>
    private WarpartyPlayer _playerOnShrine;
    /// <summary>
    /// Client-side latch so the Activate and Deactivate animator triggers each fire once per
    /// transition instead of every frame.
    /// </summary>
    private bool _activated = false;

    float _powerIncreaseTimer = 0f;
    int _playersInTeamCounter;
    private bool _isReturningToDefault = false;
    /// <summary>
    /// Player IDs that HandleShrineState compares: equal means progress belongs to the current
    /// owner and may continue, different means the bar must drain first.
    /// </summary>
    private int _previousPlayerID;
    private int _currentPlayerID;
    private bool _isEmitting;

    /// <summary>
    /// Colour the shrine fades from while Returning, so a lost shrine drains in the previous
    /// owner's colour rather than the new owner's.
    /// </summary>
    private Color _oldTeamColor = Color.grey;
    private Color _currentActiveColor;
    #endregion

    private bool _hasShownCapturingMessage = false;
    private BaseEntity _visionObject;
    private bool _previousMinimapIconChangeValue = true;
    private Color _prevColor;
    private bool capturedTextShown;
    private bool notCapturedTextShown;
    private float currentTransitionLerpValue;
    private bool ShowShrine;
    #region Sync networking
    /// <summary>
    /// Only TransitionValue is streamed; state, owner and IDs arrive by RPC, and non-server clients
    /// also integrate the value locally between stream updates.
    /// </summary>
    public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        base.OnPhotonSerializeView(stream, info);

        if (stream.IsWriting)
            stream.SendNext(TransitionValue);

        if (stream.IsReading)
            TransitionValue = (float)stream.ReceiveNext();
    }

    [PunRPC]
    protected void PUNRpcSetCaptureState(CaptureState newCaptureState)
    {
        if (!WarpartyNetworkBehaviour.isServer)
            SetCaptureState(newCaptureState);
    }

    /// <summary>
    /// Broadcasts only when the state actually changes, but the value snapping below runs on every
    /// call, so setting Captured again still forces TransitionValue to 1.
    /// </summary>
    public void SetCaptureState(CaptureState newCaptureState)
    {
        if (_captureState != newCaptureState)
        {
            _captureState = newCaptureState;

            if (WarpartyNetworkBehaviour.isServer)
                RPC("PUNRpcSetCaptureState", newCaptureState);
        }


        if (_captureState == CaptureState.CS_Captured)
        {
           TransitionValue = 1;
        }
        else if (_captureState == CaptureState.CS_Neutral)
        {
            TransitionValue = 0;
        }
        else if (CurrentOwner && _captureState == CaptureState.CS_Capturing)
        {
            // Entering Capturing with an owner records that owner's colour as the fade colour for
            // a later Returning.
            _oldTeamColor = CurrentOwner.cPlayerColor;
        }
    }

    [PunRPC]
    protected void PUNRpcSetOwner(GameObject newOwner)
    {
        if (!WarpartyNetworkBehaviour.isServer)
            SetOwner(newOwner == null ? null : newOwner.GetComponent<WarpartyPlayer>());
    }

    /// <summary>
    /// Assigns through the CurrentOwner property so the previous/current ID bookkeeping runs on
    /// server and clients alike.
    /// </summary>
    public void SetOwner(WarpartyPlayer newOwner)
    {
        if (CurrentOwner != newOwner)
        {
            CurrentOwner = newOwner;

            if (WarpartyNetworkBehaviour.isServer)
                RPC("PUNRpcSetOwner", newOwner == null ? null : newOwner.gameObject);
        }
    }

    [PunRPC]
    protected void PUNRpcSetPreviousPlayerID(int newPreviousPlayerID)
    {
        if (!WarpartyNetworkBehaviour.isServer)
            SetPreviousPlayerID(newPreviousPlayerID);
    }

    /// <summary>
    /// Same setter/RPC pattern as SetCaptureState: the server sends only on a real change, and
    /// clients apply without resending.
    /// </summary>
    public void SetPreviousPlayerID(int newPreviousPlayerID)
    {
        if (PreviousPlayerID != newPreviousPlayerID)
        {
            PreviousPlayerID = newPreviousPlayerID;

            if (WarpartyNetworkBehaviour.isServer)
                RPC("PUNRpcSetPreviousPlayerID", newPreviousPlayerID);
        }
    }

    [PunRPC]
    protected void PUNRpcSetCurrentPlayerID(int newCurrentPlayerID)
    {
        if (!WarpartyNetworkBehaviour.isServer)
            SetCurrentPlayerID(newCurrentPlayerID);
    }

    public void SetCurrentPlayerID(int newCurrentPlayerID)
    {
        if (CurrentPlayerID != newCurrentPlayerID)
        {
            CurrentPlayerID = newCurrentPlayerID;

            if (WarpartyNetworkBehaviour.isServer)
                RPC("PUNRpcSetCurrentPlayerID", newCurrentPlayerID);
        }
    }
    #endregion

    #region Getters And Setters

    public CaptureState GetCaptureState()
    {
        return _captureState;
    }

    /// <summary>
    /// On a change the fade colour is taken from the outgoing owner, or from the incoming one if
    /// there was none; PreviousPlayerID takes the old CurrentPlayerID, and CurrentPlayerID changes
    /// only for a non-null owner. Example: owner A (id 1) replaced by B (id 2) gives Previous 1,
    /// Current 2; clearing to null afterwards gives Previous 2, Current 2.
    /// </summary>
    public WarpartyPlayer CurrentOwner
    {
        get
        {
            return _currentOwner;
        }
        set
        {
            if (_currentOwner != value)
            {
                if (_currentOwner != null)
                {
                    _oldTeamColor = _currentOwner.cPlayerColor;
                }
                else if (value != null)
                {
                    _oldTeamColor = value.cPlayerColor;
                }
                SetPreviousPlayerID(CurrentPlayerID);
                if (value != null)
                {
                    SetCurrentPlayerID(value.playerControllerId);
                }
                _currentOwner = value;
            }
        }
    }

    /// <summary>
    /// Capture progress from 0 to 1; the update loops clamp it, and the bar, colour lerp and
    /// emission are driven from it.
    /// </summary>
    public float TransitionValue
    {
        get
        {
            return _transitionValue;
        }
        set
        {
            if (_transitionValue != value)
            {
                _transitionValue = value;
            }
        }
    }

    public int PreviousPlayerID
    {
        get
        {
            return _previousPlayerID;
        }
        set
        {
            _previousPlayerID = value;
        }
    }

    public int CurrentPlayerID
    {
        get
        {
            return _currentPlayerID;
        }
        set
        {
            _currentPlayerID = value;
        }
    }
    #endregion

    public WarpartyPlayer GetCurrentOwner() 
    {
        return CurrentOwner;
    }

    public void SetTransitionValue(float newValue)
    {
        TransitionValue = newValue;
    }

    /// <summary>
    /// Starts every shrine neutral-coloured with emission off and both triggers cleared; if the
    /// state is already Captured when Start runs, the activation animation is played at once.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        Entity = GetComponent<BaseEntity>();
        _skinnedMeshRenderer = GetComponentInChildren<SkinnedMeshRenderer>();
        _animator = GetComponentInChildren<Animator>();
        ChangeColor(NeutralColor);
        SetEmission(false);
        _animator.ResetTrigger(ActivateTrigger);
        _animator.ResetTrigger(DeactivateTrigger);
        if (_captureState == CaptureState.CS_Captured)
        {
            SetAnimation(ActivateTrigger);
        }
        _uiComponent = GetComponent<EntityUIComponent>();
    }

    public List<BaseEntity> GetProtectors() 
    {
        return _assignedEntities;
    }

    /// <summary>
    /// Appends without clearing or checking for duplicates, so each call adds every matching entity
    /// again.
    /// </summary>
    public void SetShrineProtectors() 
    {
        //Set all entities within range to the shrine as protectors as long as they have no owner
        var aiBehaviours = LevelCollectionManager.Instance.GetAllComponents<EntityAiBehaviourEnemy>();
        foreach (var aiComponent in aiBehaviours)
        {
            if (aiComponent == null)
            {
                continue;
            }
            if (aiComponent.GetOwner() == null)
            {
                var difference = aiComponent.transform.position - transform.position;
                if (difference.sqrMagnitude < (MaxDistanceToAddAsProtector * MaxDistanceToAddAsProtector))
                {
                    _assignedEntities.Add(aiComponent.oEntity);
                }
            }
        }
    }

    /// <summary>
    /// Runs once per frame on the server in a fixed order: drop owners no longer playing, check
    /// protectors and presence, convert thresholds in UpdateCaptureState, apply effects in
    /// HandleCaptureState, then integrate TransitionValue.
    /// </summary>
    protected override void ServerSideUpdate()
    {
        if (!WarpartyNetworkBehaviour.isServer)
        {
            Debug.LogWarning("Attempted to call ServerSideUpdate on a non-master client");
            return;
        }


        // An owner who has won or lost is removed, and the shrine drains toward neutral.
        if (CurrentOwner != null)
        {
            if (CurrentOwner.eCurrentVictoryState != WarpartyPlayer.VictoryState.VS_Playing)
            {
                SetOwner(null);
                SetCaptureState(CaptureState.CS_Returning);
            }
        }

        //Checks if certain "Wild" dinosaurs are present which shouldn't be captured by other factions
        bool bIsInvalidToCapture = false;

        foreach (TeamEntities teams in _teams)
        {
            //If there are no opponents in the zone, There is no wild dinosaurs and they are a sage -> The shrine can be captured
            //The enemy is always going to have more then 0 entities in the area but there are entities which have been assigned to the shrine which are wild

            if ((teams.Entities.Count > 0) && (teams.Owner.GetPlayerFactionType() == ChooseFactionType.FactionType_FactionSuzn)) //If player is sage and there are "Wild" dinosaurs in there
            {
                if (CampaignObjectiveManager.Instance != null && CampaignObjectiveManager.Instance.WildDinosAttackSage)
                    continue;

                //If the game mode is KoTk, We don't care about who is the closest
                if (LobbySettingsHook.GameModeId != LobbySettingsHook.GameMode.GM_King_Of_The_Hill)
                    bIsInvalidToCapture = true;
            }
        }

        // The presence branch in the else runs when there are no protectors, or when
        // bIsInvalidToCapture was set by the loop above.
        if(_assignedEntities.Count > 0 && !bIsInvalidToCapture)
        {
            //Remove any assigned dinosaurs that have died
            for (int i = _assignedEntities.Count - 1; i >= 0; i--)
            {
                // Only entities with an animator handler can be detected as dead here; the loop
                // runs backwards so RemoveAt does not skip entries.
                if (_assignedEntities[i].HasAnimatorHandler && _assignedEntities[i].AnimatorHandler.IsDead)
                {
                    _assignedEntities.RemoveAt(i);
                    
                    if( _assignedEntities.Count <= 0 && _playerOnShrine != null) //Entity has no more protectors but there are players on the shrine, Start capturing it
                        RpcChangeBarVisibility(_playerOnShrine, true);
                }
            }
            //We don't need to be worried about players because there are still wild dinosaurs inside the shrine zone
        }
        else
        {
            bool players = false;
            foreach (TeamEntities team in _teams)
            {
                // Teams whose owner is no longer playing are skipped entirely, including the
                // pruning of their dead entities.
                if(team.Owner.eCurrentVictoryState != WarpartyPlayer.VictoryState.VS_Playing)
                    continue;
                for (int i = team.Entities.Count - 1; i >= 0; i--)
                {
                    if(team.Entities[i] == null || team.Entities[i].AnimatorHandler.IsDead) {
                        // Checked before removal, so it fires when the entity being removed is the
                        // team's last one: that owner's bar is hidden and _playerOnShrine cleared.
                        if (team.Entities.Count <= 1)
                        {
                            RpcChangeBarVisibility(team.Owner, false);
                            _playerOnShrine = null;
                        }
                        team.Entities.RemoveAt(i);
                    }
                }
                if (team.Entities.Count > 0)
                {
                    players = true;
                    // Takes an unowned shrine, or keeps pushing a shrine the same owner has not
                    // finished; an owner who already holds it Captured does nothing here.
                    if (CurrentOwner == null || ((CurrentOwner == team.Owner) && (GetCaptureState() != CaptureState.CS_Captured))) 
                    {
                        SetOwner(team.Owner);
                        SetCurrentPlayerID(team.Owner.playerControllerId);
                        HandleShrineState();
                    }
                    else if(CurrentOwner != null && CurrentOwner.iTeamID != team.Owner.iTeamID)
                    {
                        var sameTeams = _teams.FindAll(x => (x.Owner.iTeamID == CurrentOwner.iTeamID) && (x.Entities.Count > 0));
                        if (sameTeams.Count == 0)
                        {
                            if (!team.Owner.IsAiPlayer())
                                team.Owner.PUNRpcUpdatePlayerMilestoneTracker(Stats.MilestoneTrackerID.SHRINES_STOLEN, 1);

                            //If previous team had captured the shrine then lets send an alert
                            if (GetCaptureState() == CaptureState.CS_Captured)
                            {
                                if (CurrentOwner != null && CurrentOwner.GetComponent<AIPlayer>() == null)//if player is not an AI then show them an alert
                                    TargetShowAlertOnTarget(CurrentOwner.connectionToClient, AlertManager.AlertType.ShrineLost);

                                // Ownership switches in the same frame, so the previous owner's
                                // progress drains under the new owner until HandleShrineState sees
                                // matching IDs again.
                                SetCaptureState(CaptureState.CS_Returning);
                            }
                            
                            //Assign new team without notification anymore
                            SetOwner(team.Owner);
                            SetCurrentPlayerID(team.Owner.playerControllerId);
                            HandleShrineState();
                        }
                    }
                }
            }
            // With nobody inside, an unfinished capture drains; a Captured shrine stays captured.
            if(players == false)
            {
                if (GetCaptureState() == CaptureState.CS_Capturing)
                {
                    SetCaptureState(CaptureState.CS_Returning);
                }
            }
        }

        //Update Team Capturing State
        UpdateCaptureState();

        //Capturing State Machine
        HandleCaptureState();

        if (GetCaptureState() == CaptureState.CS_Capturing)
        { 
            // Example: CaptureTime 5 at 60 fps adds 1/300 per frame, so a full capture takes about
            // five seconds.
            TransitionValue += Time.deltaTime / CaptureTime;
            if (TransitionValue >= 1)
            {
                TransitionValue =1;
            }
        }
        else if (GetCaptureState() == CaptureState.CS_Returning)
        {
            TransitionValue -= Time.deltaTime / CaptureTime;

            if (TransitionValue <= 0)
            {
                TransitionValue =0;
                // Once drained, the IDs are made equal, so on the next frame HandleShrineState
                // moves Returning back to Capturing for the current owner. Example: at 0.01 a step
                // of 0.02 clamps to 0 and sets Previous = Current = 2; next frame owner 2, still
                // inside, resumes Capturing.
                SetPreviousPlayerID(CurrentPlayerID);
            }
        }
      
    }
 
    /// <summary>
    /// Visual side, run on every client including a host; it reads only replicated or locally
    /// integrated values.
    /// </summary>
    protected override void ClientSideUpdate()
    {
        ChangeBarValue(TransitionValue);
        if (CurrentOwner != null)
        {
            // Particles emit only at full progress, so a partly captured shrine shows colour but
            // no particles.
            _isEmitting = TransitionValue >= 1 ? true : false;
            SetEmission(_isEmitting);
            if (GetCaptureState() == CaptureState.CS_Returning)
            {
                // Example: TransitionValue 0.5 while Returning gives a colour halfway between
                // NeutralColor and the previous owner's colour.
                ChangeColor(Color.Lerp(NeutralColor, _oldTeamColor, TransitionValue));
            }
            else
            {
                ChangeColor(Color.Lerp(NeutralColor, CurrentOwner.cPlayerColor, TransitionValue));
            }
        }
        if ((GetCaptureState() == CaptureState.CS_Capturing) || (GetCaptureState() == CaptureState.CS_Captured))
        {
            if (TransitionValue >= 1)
            {
                if (!_activated)
                {
                    _activated = true;
                    SetAnimation(ActivateTrigger);
                }
            }
        }

        if (GetCaptureState() == CaptureState.CS_Returning)
        {
            if (_activated == true)
            {
                _activated = false;
                SetAnimation(DeactivateTrigger);
            }
        }
        CheckMinimapupdate();
        //For clients
        if (!WarpartyNetworkBehaviour.isServer)
        {
            if (GetCaptureState() == CaptureState.CS_Capturing)
            {
                TransitionValue += Time.deltaTime / CaptureTime;
                if (TransitionValue >= 1)
                {
                    TransitionValue = 1;
                }
            }
            else if (GetCaptureState() == CaptureState.CS_Returning)
            {
                TransitionValue -= Time.deltaTime / CaptureTime;

                if (TransitionValue <= 0)
                {
                    TransitionValue = 0;
                    SetPreviousPlayerID(CurrentPlayerID);
                }
            }
        }
    }
    /// <summary>
    /// Sets the return-to-default intent first and applies colours only while the shrine entity is
    /// visible, so a hidden shrine keeps its last minimap colour.
    /// </summary>
    private void CheckMinimapupdate()
    {
        if ((CurrentOwner != null && CurrentOwner.eCurrentVictoryState == WarpartyPlayer.VictoryState.VS_Lost) || GetCaptureState() == CaptureState.CS_Returning)
        {
            ChangeMiniMapIcon(true);
        }
        if (GetCaptureState() == CaptureState.CS_Captured && Entity != null)
        {
            ChangeMiniMapIcon(false);
        }
        if (Entity.bIsVisible == true)
        {
            ChangeMiniMapIcon();
        }
    }

    /// <summary>
    /// A host is both server and client, so it runs both updates in the same frame.
    /// </summary>
    void Update()// Runs on every machine
    {
        if (WarpartyNetworkBehaviour.isServer)
        {
            ServerSideUpdate();
        }

        if (WarpartyNetworkBehaviour.isClient)
        {
            //Update Bar
            ClientSideUpdate();
        }
    }

    #region Capture Logic
    /// <summary>
    /// Decides the next state from the state and the ID pair. A differing pair in any active state
    /// forces Returning so the old owner's progress drains; Neutral starts Capturing; Returning
    /// with matching IDs resumes Capturing; Captured with matching IDs stays unchanged.
    /// </summary>
    private void HandleShrineState()
    {
        if (GetCaptureState() == CaptureState.CS_Capturing && PreviousPlayerID == CurrentPlayerID)
        {
            SetPreviousPlayerID(CurrentPlayerID);
            SetCaptureState(CaptureState.CS_Capturing);
        }
        else if ((GetCaptureState() == CaptureState.CS_Captured || GetCaptureState() == CaptureState.CS_Capturing || GetCaptureState() == CaptureState.CS_Returning) && PreviousPlayerID != CurrentPlayerID)
        { 
            SetCaptureState(CaptureState.CS_Returning);
        }
        else if (GetCaptureState() == CaptureState.CS_Neutral)
        {
            SetCaptureState(CaptureState.CS_Capturing);
        }
        else if (GetCaptureState() == CaptureState.CS_Returning && _previousPlayerID == CurrentPlayerID)
        {
            SetCaptureState(CaptureState.CS_Capturing);
        }
    }

    /// <summary>
    /// Applies the end of each transition; since the state changes at the same moment, the capture
    /// milestone is counted once per completed capture.
    /// </summary>
    private void UpdateCaptureState() 
    {
        switch (GetCaptureState()) 
        {
            case CaptureState.CS_Capturing:
                {
                    if (TransitionValue >= 1) 
                    {
                        if (CurrentOwner != null) 
                        {
                            CurrentOwner.PUNRpcUpdatePlayerMilestoneTracker(Stats.MilestoneTrackerID.SHRINES_CAPTURED, 1);
                        }
                        SetCaptureState(CaptureState.CS_Captured);
                    }
                    break;
                }
            case CaptureState.CS_Returning:
                {
                    if (TransitionValue <= 0)
                    {
                        SetCaptureState(CaptureState.CS_Neutral);
                    }
                    break;
                }
        }
    }

    /// <summary>
    /// Called every server frame after UpdateCaptureState, so one-shot effects are guarded by
    /// _hasShownCapturingMessage and _visionObject; the flag is reset in every other state so the
    /// next capture alerts again.
    /// </summary>
    private void HandleCaptureState() 
    {
        switch (GetCaptureState()) 
        {
            case CaptureState.CS_Capturing: 
              {
                    if (!_hasShownCapturingMessage) 
                    {
                        _hasShownCapturingMessage = true;
                        if (CurrentOwner != null && CurrentOwner.GetComponent<AIPlayer>() == null) //if player is not an AI then show them an alert
                            TargetShowAlertOnTarget(CurrentOwner.connectionToClient, AlertManager.AlertType.ShrineBeingCaptured);
                    }
                    break;
            }
            case CaptureState.CS_Returning:
                {
                    _hasShownCapturingMessage = false;
                    if (_visionObject) 
                    {
                        // Ownership changes earlier in ServerSideUpdate, so CurrentOwner here may
                        // already be the contesting player, or null when the owner stopped
                        // playing.
                        NotifyWhenShrineIsLost.Invoke(this, CurrentOwner);

                        _visionObject.CleanupEntity();
                        _visionObject = null;
                    }
                    break;
                }
            case CaptureState.CS_Captured:
                {
                    _hasShownCapturingMessage = false;
                    if (WarpartyNetworkBehaviour.isServer)
                    {
                        // A Captured shrine without an owner falls back to Neutral, which also
                        // resets TransitionValue to 0.
                        if (CurrentOwner == null)
                        {
                            SetCaptureState(CaptureState.CS_Neutral);
                            return;
                        }

                        // The vision entity exists only while captured; spawning it is the
                        // one-shot marker for the capture event and alert.
                        if (!_visionObject) 
                        {
                            NotifyWhenShrineIsCaptured.Invoke(this, CurrentOwner);
                            _visionObject = Utility.CreateEntity<BaseEntity>(transform.position, VisionEntity.transform.rotation, VisionEntity, CurrentOwner);

                            if (CurrentOwner != null) 
                            {
                                TargetShowAlertOnTarget(CurrentOwner.connectionToClient, AlertManager.AlertType.ShrineCaptured);
                            }
                        }

                        _powerIncreaseTimer += Time.deltaTime;

                        // The interval is PowerIncreaseTime when _playersInTeamCounter is 0 or 1,
                        // else PowerIncreaseTime × counter × 0.75; for example 1 s with counter 3
                        // gives a grant every 2.25 s.
                        if (_powerIncreaseTimer > PowerIncreaseTime *  (_playersInTeamCounter > 1 ? _playersInTeamCounter * 0.75f : 1)) 
                        {
                            _powerIncreaseTimer = 0;
                            // In campaign mode only the owner gains power; otherwise every player
                            // sharing the owner's iTeamID does.
                            if (GameState.campaignMode)
                            {
                                CurrentOwner.PowerHandler.IncreasePowerAmount();
                            }
                            else
                            {
                                foreach (var player in WarpartyPlayer.AllGamePlayers) 
                                {
                                    if (CurrentOwner != null) 
                                    {
                                        if (player.iTeamID == CurrentOwner.iTeamID) 
                                        {
                                            player.PowerHandler.IncreasePowerAmount();
                                        }
                                    }
                                }
                            }
                        }
                    }
                    break;
                }
            case CaptureState.CS_Neutral:
                {
                    _hasShownCapturingMessage = false;
                    if (_visionObject) 
                    {
                        _visionObject.CleanupEntity();
                    }
                    break;
                }
        }
    }

    /// <summary>
    /// Sets the minimap icon color back to its default color
    /// </summary>
    private void SetMinimapColorsToDefault() 
    {
        MinimapIconColor = _defaultMinimapIconColor;
        GetComponent<EntityUIComponent>().cIconColourOverride = MinimapIconColor;
        GetComponent<EntityUIComponent>().RefreshMinimapIcons(true);
    } 

    /// <summary>
    /// Server-only bookkeeping: ignores colliders without a BaseEntity and ownerless or dead
    /// entities, then records the entity under its owner's entry, creating one entry per owner.
    /// </summary>
    public void OnTriggerEnter(Collider other)
    {
        if (!WarpartyNetworkBehaviour.isServer) return; //Don't check on other computers

        var trigger = other.GetComponent<BaseEntity>();
        if (!trigger)
            return;

        if (!trigger.HasOwner || trigger.AnimatorHandler.IsDead)
            return;

        if (_playerOnShrine == null)
            _playerOnShrine = trigger.GetOwner();

        //If there are no wild dinos on the shrine try to start capturing
        if (_assignedEntities.Count == 0 || trigger.GetOwner().GetFactionType() == FactionType.FT_Sage) 
        {
            RpcChangeBarVisibility(trigger.GetOwner(), true);
        }

        //Check for team collision
        bool teamCollision = false;
        foreach (TeamEntities team in _teams)
        {
            if (team.Owner == trigger.GetOwner())
            {
                teamCollision = true;

                //If entity not already in entity list then add entity
                if (!team.Entities.Contains(trigger))
                {
                    team.Entities.Add(trigger);
                }
            }
        }
        //If no team collision, add TeamEntity object and team entity
        if (!teamCollision)
        {
            _teams.Add(new TeamEntities() { Owner = trigger.GetOwner(), Entities = new List<BaseEntity>() { trigger } });
        }
    }

    /// <summary>
    /// Removes the entity from its owner's entry before the HasOwner check; if that owner now has
    /// nothing inside, their bar is hidden and, for _playerOnShrine, an unfinished capture turns to
    /// Returning.
    /// </summary>
    public void OnTriggerExit(Collider other)
    {
        if (!WarpartyNetworkBehaviour.isServer) return; //Don't check on other computers

        var trigger = other.GetComponent<BaseEntity>();

        if (!trigger)
            return;

        //Is player and shrine capturing?
        for (int i = _teams.Count - 1; i >= 0; i--)
        {
            if (_teams[i].Owner == trigger.GetOwner() && _teams[i].Entities.Contains(trigger))
            {
                _teams[i].Entities.Remove(trigger);
            }
        }

        if (!trigger.HasOwner)
            return;
        //Do we need to stop capturing?
        //If player leaves area and owner has no more players then stop capturing
        for (int i = 0; i < _teams.Count; i++)
        {
            if (_teams[i].Owner == trigger.GetOwner())
            {
                if (_teams[i].Entities.Count <= 0)
                {
                    RpcChangeBarVisibility(trigger.GetOwner(), false);
                    if (_playerOnShrine == trigger.GetOwner()) 
                    {
                        _playerOnShrine = null;
                        if(GetCaptureState() == CaptureState.CS_Capturing)
                        {
                            // Assigned directly instead of through SetCaptureState, so no RPC is
                            // sent and TransitionValue is not snapped here.
                            _captureState = CaptureState.CS_Returning;
                        }
                    }
                    break;
                }
            }
        }
    }
    /// <summary>
    /// Sets Animation
    /// </summary>
    /// <param name="trigger"></param>
    private void SetAnimation(string trigger)
    {
        _animator.ResetTrigger(ActivateTrigger);
        _animator.ResetTrigger(DeactivateTrigger);
        _animator.SetTrigger(trigger);
    }

    /// <summary>
    /// Changes the owning team of the shrine's minimap icon depending on the intent (if it should be returning to normal [default team] or not)
    /// </summary>
    /// <param name="returningToDefault"></param>
    private void ChangeMiniMapIcon(bool returningToDefault) 
    {
        if (_previousMinimapIconChangeValue != returningToDefault) 
        {
            _previousMinimapIconChangeValue = returningToDefault;

            _isReturningToDefault = returningToDefault;
        }
    }
    /// <summary>
    /// Changes the minimap icon based on either the team that owns it or the default color of a shrine
    /// </summary>
    private void ChangeMiniMapIcon() 
    {
        if (CurrentOwner != null && GetCaptureState() == CaptureState.CS_Captured)
        {
            MinimapIconColor = CurrentOwner.cPlayerColor;
        }
        else if (_isReturningToDefault) 
        {
            MinimapIconColor = _defaultMinimapIconColor;
        }

        // already updated
        if(_currentAssignedMinimapColor == MinimapIconColor)
        {
            return;
        }
        _currentAssignedMinimapColor = MinimapIconColor;


        _uiComponent.cIconColourOverride = MinimapIconColor;
        _uiComponent.RefreshMinimapIcons(true);
    }

    /// <summary>
    /// The two flags make each text change happen once per crossing of full progress: reaching 1
    /// with an owner hides the bar and shows the capturer's name, and dropping below 1 shows the
    /// capturing text, reenabling the UI only when ShowShrine is set.
    /// </summary>
    protected void ChangeBarValue(float transition)
    {
        if (_uiComponent && _uiComponent.ShrineBar != null)
            _uiComponent.ShrineBar.FillBar(transition);

        if (transition >= 1)
        {
            if (!capturedTextShown)
            {
                if (_uiComponent && _uiComponent.ShrineBar != null)
                {
                    _uiComponent.ShrineBar.DisableBar();

                    if (CurrentOwner != null)
                    {
                        capturedTextShown = true;
                        notCapturedTextShown = false;
                        _uiComponent.ShrineBar.Changetext(Language.Get("CAPTURED_BY") + " " + CurrentOwner.playerName);
                    }
                }
            }
        }
        else
        {
            if (!notCapturedTextShown)
            {
                if (_uiComponent && _uiComponent.ShrineBar != null)
                {
                    if (ShowShrine && !_uiComponent.ShrineBar._bar.enabled)
                        _uiComponent.ShrineBar.EnableShrineUI();

                    _uiComponent.ShrineBar.Changetext(Language.Get("CAPTURING_SHRINE"));
                    capturedTextShown = false;
                    notCapturedTextShown = true;
                }
            }
        }
    }

    private void StopPlayingParticle()
    {
        foreach (ParticleSystem particle in ParticleSystem)
        {
            if (particle == null)
            {
                continue;
            }
            particle.Stop();
        }
    }

    /// <summary>
    /// Turning emission off leaves systems playing with emission disabled; only enabling starts a
    /// stopped system.
    /// </summary>
    private void SetEmission(bool isEmitting)
    {
        foreach (ParticleSystem particle in ParticleSystem)
        {
            if (particle == null)
            {
                continue;
            }
            ParticleSystem.EmissionModule em = particle.emission;
            em.enabled = isEmitting;
            if (!particle.isPlaying)
            {
                if (isEmitting)
                {
                    particle.Play();
                }
            }
        }
    }

    /// <summary>
    /// Accessing materials gives this renderer its own material instances, so shrines are tinted
    /// independently; particle gradients keep their alpha keys and get a single flat colour.
    /// </summary>
    private void ChangeColor(Color c)// Runs on every machine
    {
        foreach (Material m in _skinnedMeshRenderer.materials)
        {
            if (m.HasProperty("_EmissiveColor"))
                m.SetColor("_EmissiveColor", c);
        }

        foreach (ParticleSystem particle in ParticleSystem)
        {
            if (particle == null)
                continue;
            ParticleSystem.ColorOverLifetimeModule ps;
            ps = particle.colorOverLifetime;
            if (!ps.enabled)
            {
                ps.enabled = true;
            }

            GradientAlphaKey[] gaKeys = ps.color.gradient.alphaKeys;
            Gradient gradient = new Gradient();
            gradient.SetKeys(new GradientColorKey[] { new GradientColorKey(c, 0f), new GradientColorKey(c, 1f) }, gaKeys);
            ps.color = gradient;
        }
    }
    #endregion

    /// <summary>
    /// Clears the shared static events, which removes listeners registered for every shrine, not
    /// just this one.
    /// </summary>
    private void OnDestroy()
    {
        NotifyWhenShrineIsCaptured.RemoveAllListeners();
        NotifyWhenShrineIsLost.RemoveAllListeners();
    }

    #region Client Side Processing
    /// <summary>
    /// Sent to the target only if it has no AIPlayer component, and always to every human spectator
    /// so they follow the capture too.
    /// </summary>
    void RpcChangeBarVisibility(WarpartyPlayer target, bool show)
    {
        if (!target)
            return;

        if (target.GetComponent<AIPlayer>() == null)//we dont send requests to ai players only to human players
        {
            TargetRPC("PUNTargetChangeBarVisibility", target, show);
        }

        foreach (HumanPlayer player in WarpartyPlayer.AllHumanSpectators)
        {
            TargetRPC("PUNTargetChangeBarVisibility", player, show);
        }
    }

    [PunRPC]
    protected void PUNTargetChangeBarVisibility(bool show)
    {
        if (show)
        {
            if (_uiComponent && _uiComponent.ShrineBar != null)
            {
                _uiComponent.ShrineBar.EnableShrineUI();
                ShowShrine = true;
                notCapturedTextShown = false;
                capturedTextShown = false;
            }
        }
        else
        {
            if (_uiComponent && _uiComponent.ShrineBar != null)
            {
                _uiComponent.ShrineBar.DisableShrineUI();
                ShowShrine = false;
            }
        }
    }

    /// <summary>
    /// Routed like RpcChangeBarVisibility: the target if human, plus every human spectator.
    /// </summary>
    void TargetShowAlertOnTarget(WarpartyPlayer targetPlayer, AlertManager.AlertType type)
    {
        if (targetPlayer.GetComponent<AIPlayer>() == null)//we dont send requests to ai players only to human players
        {
            TargetRPC("PUNTargetShowAlertOnTarget", targetPlayer, type);
        }

        foreach(HumanPlayer player in WarpartyPlayer.AllHumanSpectators)
        {
            TargetRPC("PUNTargetShowAlertOnTarget", player, type);
        }
    }

    [PunRPC]
    protected void PUNTargetShowAlertOnTarget(AlertManager.AlertType type)
    {
        // The being-captured alert is silent; ShrineLost plays the loss sound and every other type
        // the success sound, on the local player.
        if(type != AlertManager.AlertType.ShrineBeingCaptured)
            WarpartyPlayer.Local.GetComponent<HumanPlayer>().PlayShrineSounds(type == AlertManager.AlertType.ShrineLost ? false : true);
        AlertManager.Instance.ShowAlert(type);
    }
    #endregion
}
