/*
 * Keeps a player's end-of-game statistics over Photon: units trained, army units lost, actions,
 * and time spent supply capped. The server holds the counts that matter and pushes them out by
 * RPC. Other instances queue their actions and send them to the server on a three-second tick. The
 * server broadcasts its total on that same tick. Supply-capped time builds up on the server
 * between the capped and uncapped transitions and is sent with each change.
 */
using UnityEngine;
using Photon.Pun;

public class EndGameStatsManager : WarpartyNetworkBehaviour
{
    private int _villagersTrained;
    private int _armyUnitsTrained;
    private int _armyUnitsLost;
    private int _actions;
    private bool _supplyCapped;
    private bool _getTimeWhenSupplyCapped = false;
    private bool _endedCountingSupplyCappedTime = false;
    private float _lastTimeCapped;
    private float _supplyCappedCount;

    HumanPlayer _humanPlayer;

    /// <summary>
    /// Actions queued on a client between ticks. The timer and interval, in seconds, drive the sync
    /// in Update.
    /// </summary>
    int _actionsToAddOnNextUpdate = 0;
    float _actionUpdateTimer = 0f;
    float _actionUpdateInterval = 3f;

    protected override void Awake()
    {
        base.Awake();
        _humanPlayer = GetComponent<HumanPlayer>();
    }

    private void Update()
    {
        // Both branches share one three-second tick. The pending count is cleared on every
        // instance afterwards, including the server, where AddAction never increments it.
        _actionUpdateTimer += UnityEngine.Time.deltaTime;
        if (_actionUpdateTimer >= _actionUpdateInterval)
        {
            _actionUpdateTimer = 0;

            if (!isServer)
            {
                if (_actionsToAddOnNextUpdate > 0)
                {
                    Command("PUNCmdAddAction", _actionsToAddOnNextUpdate);   
                }
            }
            else
            {
                RPC("PUNRpcSetActionsOnClient", _actions);
            }

            _actionsToAddOnNextUpdate = 0;
        }
    }

    public int GetVillagersTrained()
    {
        return _villagersTrained;
    }

    /// <summary>
    /// On the server, the RPC updates the clients, and an instance that is also a client counts
    /// through the RPC. The direct call covers an instance that is not a client, so each instance
    /// adds the amount only once.
    /// </summary>
    public void AddVillagerTrained(int amount = 1)
    {
        if (isServer)
        {
            RPC("PUNRpcAddVillagerTrained", amount);
        }
        if (!isClient)
        {
            PUNRpcAddVillagerTrained(amount);
        }
    }

    [PunRPC]
    protected void PUNRpcAddVillagerTrained(int amount)
    {
        _villagersTrained += amount;
    }

    public int GetArmyUnitsTrained()
    {
        return _armyUnitsTrained;
    }

    public void AddArmyUnitTrained()
    {
        if (isServer)
        {
            RPC("PUNRpcAddArmyUnitTrained");
        }
        if (!isClient)
        {
            PUNRpcAddArmyUnitTrained();
        }
    }

    [PunRPC]
    protected void PUNRpcAddArmyUnitTrained()
    {
        _armyUnitsTrained++;
    }

    public int GetArmyUnitsLost()
    {
        return _armyUnitsLost;
    }

    public void AddArmyUnitLost()
    {
        if (isServer)
        {
            RPC("PUNRpcAddArmyUnitLost");
        }
        if (!isClient)
        {
            PUNRpcAddArmyUnitLost();
        }
    }

    [PunRPC]
    protected void PUNRpcAddArmyUnitLost()
    {
        _armyUnitsLost++;
    }

    public int GetActions()
    {
        return _actions;
    }

    /// <summary>
    /// Divides total actions by elapsed minutes and rounds the result. For example, 450 actions
    /// over 2.5 minutes gives 180.
    /// </summary>
    public ushort GetActionsPerMinute()
    {
        if (_humanPlayer)
        {
            float time = _humanPlayer.GetTimeAsMinutes();
            return (ushort)Mathf.Round((float)_actions / (float)time);
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// The server counts the action at once. A client only queues it until the next tick in Update.
    /// </summary>
    public void AddAction()
    {
        if (isServer)
        {
            AddActionToClient();
        }
        else
        {
            _actionsToAddOnNextUpdate++;
        }
    }

    [PunRPC]
    protected void PUNCmdAddAction(int amount = 1)
    {
        AddActionToClient(amount);
    }

    /// <summary>
    /// Guarded so that only the server changes the total. It is reached from AddAction and from
    /// PUNCmdAddAction.
    /// </summary>
    void AddActionToClient(int amount = 1)
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call AddActionToClient on a non-master client");
            return;
        }
        _actions += amount;
    }

    /// <summary>
    /// Clients overwrite their count with the server's total, so their own queued actions show up
    /// only after the server has added and rebroadcast them.
    /// </summary>
    [PunRPC]
    protected void PUNRpcSetActionsOnClient(int amount)
    {
        if (!isClient)
        {
            Debug.LogWarning("Attempted to call PUNRpcSetActionsOnClient on a non-client");
            return;
        }
        _actions = amount;
    }

    public void SetSupplyCapped(bool supplyCapped)
    {
        if (isServer)
        {
            SetSupplyCappedClient(supplyCapped);
        }
        else
        {
            Command("PUNCmdSetSupplyCapped", supplyCapped);
        }
    }

    [PunRPC]
    protected void PUNCmdSetSupplyCapped(bool supplyCapped)
    {
        SetSupplyCappedClient(supplyCapped);
    }

    /// <summary>
    /// Entering the capped state records a start time, and leaving it adds the elapsed seconds. For
    /// example, capped at 100 s and uncapped at 130 s adds 30. Repeating the current state changes
    /// nothing.
    /// </summary>
    void SetSupplyCappedClient(bool supplyCapped)
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call SetSupplyCappedClient on a non-master client");
            return;
        }

        if (supplyCapped && !_supplyCapped) 
        {
            _lastTimeCapped = Time.time;
        }
        else if (!supplyCapped && _supplyCapped)
        {
            _supplyCappedCount += Time.time - _lastTimeCapped;
        }

        // Runs only when the state changes; the RPC reaches the other clients, and this instance
        // too where it is also a client, which then sets the same values.
        if (isServer && _supplyCapped != supplyCapped)
        {
            RPC("PUNRpcSetSupplyCapped", supplyCapped, _supplyCappedCount);
        }
        // Assigned after the comparison above, so the RPC fires only on a real change.
        _supplyCapped = supplyCapped;
    }

    [PunRPC]
    protected void PUNRpcSetSupplyCapped(bool supplyCapped, float supplyCappedCount )
    {
        _supplyCapped = supplyCapped;
        _supplyCappedCount = supplyCappedCount;
    }

    public bool GetSupplyCapped()
    {
        return _supplyCapped;
    }

    public string GetSupplyCappedCount()
    {
        return HumanPlayer.TimeToString(_supplyCappedCount);
    }

    public float GetSupplyCappedCountAsFloat()
    {
        return _supplyCappedCount;
    }

    /// <summary>
    /// Resets values only on this instance. No RPC is sent, and the pending actions and the tick
    /// timer are left unchanged.
    /// </summary>
    public void ClearAllStats()
    {
        _villagersTrained = 0;
        _armyUnitsTrained = 0;
        _armyUnitsLost = 0;
        _actions = 0;
        _supplyCapped = false;
        _lastTimeCapped = 0f;
        _supplyCappedCount = 0f;
    }
}
