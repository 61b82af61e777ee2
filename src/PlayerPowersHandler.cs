/*
 * Tracks a player's power resource and the power objects the player owns, keeping both in step
 * over Photon. PowerAmount is streamed in OnPhotonSerializeView, and server methods and RPC
 * commands change it, clamping to 0–2000 outside survival mode and raising OnPowerChanged with the
 * old and new values. On start, a coroutine waits for settings and level loading; the server then
 * network-instantiates the faction's power prefabs, records them and their actions, and tells
 * clients to add the same objects. ClearAllPowers destroys them and sets a flag that Update turns
 * into a fresh run of that coroutine.
 */
using Photon.Pun;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;


[System.Serializable]
public class PlayerPowersHandler : WarpartyNetworkBehaviour
{
    
    #region Inspector Variables

    /// <summary>
    /// ChosenPowers and ChosenPowersActions are parallel lists: index i of each belongs to the same
    /// power, so every add or remove touches both.
    /// </summary>
    [HideInInspector]
    public List<Power> ChosenPowers = new List<Power>();
    public List<string> ChosenPowersActions = new List<string>();

    /// <summary>
    /// Per-faction prefab lists; ServerAddPowerToPlayer picks one by the owner's faction.
    /// </summary>
    [SerializeField]
    public List<Power> MikaPowers = new List<Power>();
    public List<Power> CharPowers = new List<Power>();
    public List<Power> SuznPowers = new List<Power>();
    /// <summary>
    /// Sent by the side that writes the Photon stream and overwritten on the side that reads it.
    /// </summary>
    public int PowerAmount;

    /// <summary>
    /// Multiplier on deductions: with the default 1, a deduction of 30 removes 30; with 0.5 it
    /// removes 15.
    /// </summary>
    public float PowerReductionValue = 1;

    /// <summary>
    /// Seconds between passive +1 gains in Update; zero or less turns the gain off, and Initialize
    /// sets it to zero once loading finishes.
    /// </summary>
    public float PowerIncreaseTime;
    float PowerIncreaseTimer;

    public EventResourceChange OnPowerChanged = new EventResourceChange();

    #endregion

    #region Private Variables

    WarpartyPlayer _player;
    PowerWheel _powerWheelUI;
    bool _powerWheelUIInit;
    bool _isInitialized;

    bool _reInitialize = false;

    #endregion

    #region UnityCallbacks

    public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        base.OnPhotonSerializeView(stream, info);
        // Photon streams are positional, so the read side must take the same values in the same
        // order after the base class's data.
        if (stream.IsWriting)
        {
            stream.SendNext(PowerAmount);
        }
        if (stream.IsReading)
        {
            PowerAmount = (int)stream.ReceiveNext();
        }
    }

    public WarpartyPlayer Owner
    {
        get
        {
            if (!_isInitialized)
            {
                InitializePlayer();
            }
            return _player;
        }
    }

    public PowerWheel PowerWheelUI
    {
        get
        {
            if (!_powerWheelUIInit)
            {
                // Created on first access and again after ClearAllPowers resets the flag, so
                // callers after a clear get a new instance.
                _powerWheelUI = new PowerWheel();
                _powerWheelUIInit = true;
            }

            return _powerWheelUI;
        }
    }

    protected override void Start()
    {
        base.Start();
        StartCoroutine(Initialize());
    }

    void Update()
    {
        // Once the player is no longer in the playing state, nothing below runs, including
        // reinitialization and passive gain.
        if (_player && _player.eCurrentVictoryState != WarpartyPlayer.VictoryState.VS_Playing) { return; }

        // Initialization and reinitialization each use up a frame: after ClearAllPowers, the first
        // frame refetches the player and the next restarts the loading coroutine.
        if (!_isInitialized)
        {
            InitializePlayer();
            return;
        }

        if (_reInitialize)
        {
            ReInitialize();
            return;
        }

        if (!WarpartyNetworkBehaviour.isServer)
        {
            return;
        }

        if (PowerIncreaseTime <= 0)
        {
            return;
        }

        // The timer resets to zero rather than subtracting, so time past the threshold is dropped;
        // with PowerIncreaseTime 2, the gain comes on the first frame whose total exceeds 2
        // seconds.
        PowerIncreaseTimer += Time.deltaTime;
        if (PowerIncreaseTime < PowerIncreaseTimer)
        {
            PowerIncreaseTimer = 0;

            int PreviousPower = PowerAmount;
            PowerAmount += 1;
            // Outside survival mode the passive gain stops at 2000; survival mode has no cap.
            if (PowerAmount > 2000 && !GameState.SurvivalMode)
            {
                PowerAmount = 2000;
            }
            if (OnPowerChanged != null)
            {
                OnPowerChanged.Invoke(PreviousPower, PowerAmount);
            }
        }
    }

    #endregion

    private void InitializePlayer()
    {
        _player = GetComponent<WarpartyPlayer>();
        _isInitialized = true;
    }

    public int GetPowerAmount()
    {
        return PowerAmount;
    }

    public void SetPowerAmount(int powerAmount)
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call SetPowerAmount on a non-master client");
            return;
        }

        if (_player && _player.eCurrentVictoryState != WarpartyPlayer.VictoryState.VS_Playing)
        {
            return;
        }

        int PreviousPower = PowerAmount;
        if (!GameState.SurvivalMode)
        {
            // Clamping keeps the value in 0–2000, so -5 sets 0 and 2500 sets 2000; survival mode
            // takes the raw value, negatives included.
            PowerAmount = Mathf.Clamp(powerAmount, 0, 2000);
        } else
        {
            PowerAmount = powerAmount;
        }
        if (OnPowerChanged != null)
        {
            OnPowerChanged.Invoke(PreviousPower, PowerAmount);
        }
    }

    public void CmdSetPowerAmount(int powerAmount, bool restarting = false)
    {
        // Routed by method name through the base Command helper, so the string must match the
        // PunRPC method below.
        Command("PUNCmdSetPowerAmount", powerAmount, restarting);
    }

    [PunRPC] public void PUNCmdSetPowerAmount(int powerAmount, bool restarting)
    {
        // The restarting flag lets ClearAllPowers zero the amount even after the match has ended,
        // when the state check would otherwise reject it.
        if (!restarting && _player && _player.eCurrentVictoryState != WarpartyPlayer.VictoryState.VS_Playing)
        {
            return;
        }

        int PreviousPower = PowerAmount;
        if (!GameState.SurvivalMode)
        {
            PowerAmount = Mathf.Clamp(powerAmount, 0, 2000);
        }
        else
        {
            PowerAmount = powerAmount;
        }
        if (OnPowerChanged != null)
        {
            OnPowerChanged.Invoke(PreviousPower, PowerAmount);
        }
    }

    public void IncreasePowerAmount()
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call IncreasePowerAmount on a non-master client");
            return;
        }

        if (_player && _player.eCurrentVictoryState != WarpartyPlayer.VictoryState.VS_Playing)
        {
            return;
        }
        
        int PreviousPower = PowerAmount;
        if (!GameState.SurvivalMode)
        {
            PowerAmount = Mathf.Clamp(PowerAmount + 1, 0, 2000);
        } else
        {
            PowerAmount++;
        }
        if (OnPowerChanged != null)
        {
            OnPowerChanged.Invoke(PreviousPower, PowerAmount);
        }
    }

    public void CmdDeductPowerAmount(int amount)
    {
        Command("PUNCmdDeductPowerAmount", amount);
    }

    [PunRPC] public void PUNCmdDeductPowerAmount(int amount)
    {
        if (_player && _player.eCurrentVictoryState != WarpartyPlayer.VictoryState.VS_Playing)
        {
            return;
        }

        int PreviousPower = PowerAmount;
        // The product is truncated toward zero, so amount 5 at a multiplier of 0.5 removes 2; no
        // clamp is applied, so the result can go below zero.
        PowerAmount -= (int)(amount * PowerReductionValue);
        if (OnPowerChanged != null)
        {
            OnPowerChanged.Invoke(PreviousPower, PowerAmount);
        }
    }

    IEnumerator Initialize()
    {
        // Polls at each end of frame until the settings manager exists and has finished loading
        // and the level flag is set, so powers are spawned only into a loaded scene.
        while (WarpartyPUNGameSettingsManager.Instance == null || !WarpartyPUNGameSettingsManager.Instance.FinishedLoading || !s_levelHasLoaded)
        {
            yield return new WaitForEndOfFrame();
        }

        if (isServer)
        {
            ServerAddPowerToPlayer();
        }

        PowerIncreaseTime = 0;
    }

    void ReInitialize()
    {
        StartCoroutine(Initialize());
        // Cleared right after starting, so Update does not launch a second coroutine while the
        // first is still waiting.
        _reInitialize = false;
    }

    public void ClearAllPowers()
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call ClearAllPowers on a non-master client");
            return;
        }

        CmdSetPowerAmount(0, true);
        // Walks backwards so RemoveAt does not shift entries not yet visited; null entries are
        // removed from both lists without a Destroy.
        for (int i = ChosenPowers.Count - 1; i >= 0; i--)
        {
            Power power = ChosenPowers[i];
            if (power != null)
            {
                Destroy(power.gameObject);
            }
            ChosenPowers.RemoveAt(i);
            ChosenPowersActions.RemoveAt(i);
        }
        _isInitialized = false;
        _powerWheelUIInit = false;
        _reInitialize = true;
        // Clients clear their own lists in this RPC; the server skips the RPC body because it has
        // already cleared here.
        RpcClearAllPowers();
    }

    void RpcClearAllPowers()
    {
        RPC("PUNRpcClearAllPowers");
    }

    [PunRPC] protected void PUNRpcClearAllPowers()
    {
        if (!isServer) {
            CmdSetPowerAmount(0);
            _isInitialized = false;
            _powerWheelUIInit = false;
            _reInitialize = true;
            for (int i = ChosenPowers.Count - 1; i >= 0; i--)
            {
                Destroy(ChosenPowers[i].gameObject);
                ChosenPowers.RemoveAt(i);
                ChosenPowersActions.RemoveAt(i);
            }
        }
    }

    public void ServerAddPowerToPlayer()
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call ServerAddPowerToPlayer on a non-master client");
            return;
        }

        // This local list shadows the field, which is why the field is reached through this below;
        // the local only points at the faction's prefab list.
        List<Power> ChosenPowers;
        switch (Owner.GetPlayerFactionType())
        {
            case ChooseFactionType.FactionType_FactionMika:
                ChosenPowers = MikaPowers;
                break;
            case ChooseFactionType.FactionType_FactionChar:
                ChosenPowers = CharPowers;
                break;
            case ChooseFactionType.FactionType_FactionSuzn:
                ChosenPowers = SuznPowers;
                break;
            // An unknown faction logs an error and uses an empty list, so no powers are added.
            default:
                Debug.LogError("We tried to add powers but the factiontype was :" + Owner.GetPlayerFactionType());
                ChosenPowers = new List<Power>();
                break;
        }

        for (int i = 0; i < ChosenPowers.Count; i++)
        {
            // Each prefab is network-instantiated at the origin in group 0; the server records it,
            // then tells clients to add the same object.
            Power NewPower = WarpartyPUNUtility.PUNInstantiate(ChosenPowers[i], 0).GetComponent<Power>();
            NewPower.SetOwner(GetComponent<WarpartyPlayer>());
            this.ChosenPowers.Add(NewPower);
            ChosenPowersActions.Add(NewPower.PowerAction);
            RpcAddPowerToPlayer(NewPower.gameObject);
        }
    }

    public void RpcAddPowerToPlayer(GameObject obj)
    {
        RPC("PUNRpcAddPowerToPlayer", obj);
    }

    [PunRPC] public void PUNRpcAddPowerToPlayer(GameObject obj)
    {
        // The server already added its powers in ServerAddPowerToPlayer, so it returns here to
        // avoid listing them twice.
        if (isServer)
        {
            return;
        }

        Power power = obj.GetComponent<Power>();
        ChosenPowers.Add(power);
        ChosenPowersActions.Add(power.PowerAction);
    }
}
