/*
 * Holds a player's current and maximum food and crystal amounts. The server changes amounts
 * through the Change and Set methods. These clamp the value and raise the matching change event
 * with the old and new amounts. Current amounts reach other clients through the Photon view
 * stream, while maximums travel by RPC when they are set on the server. OnStartServer has to run
 * before amounts change; until then both maximums are 0, so ChangeFoodAmount and
 * ChangeCrystalAmount would clamp every result to 0.
 */
using Photon.Pun;
using System;
using UnityEngine;

[RequireComponent(typeof(WarpartyPlayer))]
public class PlayerResourceContainerComponent : WarpartyNetworkBehaviour
{
    #region Resources
    [Header("Base values for player")]
    [SerializeField] private int iBaseMaxCrystal = Int32.MaxValue;

    [SerializeField] private int iBaseMaxFood = Int32.MaxValue;

    public int iStartFood = 50;
    public int iStartCrystal = 0;

    protected int m_iCurrentFood;
    protected int m_iMaxFood;

    protected int m_iCurrentCrystal;
    protected int m_iMaxCrystal;
    #endregion Resources

    public EventResourceChange EventOnFoodChange = new EventResourceChange();
    public EventResourceChange EventOnCrystalChange = new EventResourceChange();

    private WarpartyPlayer m_oPlayer;

    #region Network
    public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        base.OnPhotonSerializeView(stream, info);

        // The write order and the read order must match: food first, then crystal. Maximums are
        // not streamed; they arrive through the max RPCs below.
        if (stream.IsWriting)
        {
            stream.SendNext(m_iCurrentFood);
            stream.SendNext(m_iCurrentCrystal);
        }
        if (stream.IsReading)
        {
            m_iCurrentFood = (int)stream.ReceiveNext();
            m_iCurrentCrystal = (int)stream.ReceiveNext();
        }
    }
    #endregion Network

    #region Getter/Setter

    public int iCurrentFood
    {
        get { return m_iCurrentFood; }
    }
    public int iMaxFood
    {
        get { return m_iMaxFood; }
        set { SetMaxFood(value); }
    }
    public int iCurrentCrystal
    {
        get { return m_iCurrentCrystal; }
    }
    public int iMaxCrystal
    {
        get { return m_iMaxCrystal; }
        set { this.SetMaxCrystal(value); }
    }

    //----------------------------------
    // Return the container's player.
    // Caches the component if it doesn't exist
    //----------------------------------
    public WarpartyPlayer oPlayer
    {
        get
        {
            // The lookup runs only on first access, or again after the cached reference compares
            // equal to null.
            if (m_oPlayer == null)
            {
                m_oPlayer = this.GetComponent<WarpartyPlayer>();
            }
            return m_oPlayer;
        }
    }

    public override void OnStartServer()
    {
        base.OnStartServer();

        // These go through the property setters, so on the server each maximum is also sent to
        // clients by RPC.
        iMaxFood = iBaseMaxFood;
        iMaxCrystal = iBaseMaxCrystal;

        // With the defaults this sets food to 50 and crystal to 0 and raises both change events.
        // If the player is not in the playing state, both calls do nothing, because isRestarting
        // is false.
        SetFoodAmount(iStartFood);
        SetCrystalAmount(iStartCrystal);
    }

    public int ChangeFoodAmount(int delta)
    {
        if (!WarpartyNetworkBehaviour.isServer)
        {
            Debug.LogWarning("Attempted to call ChangeFoodAmount on a non-master client");
            return iCurrentFood;
        }

        if (delta == 0)
        {
            return iCurrentFood;
        }

        // A missing player component or a player not in the playing state leaves the amount as it
        // is, and no event is raised.
        if (oPlayer == null || oPlayer.eCurrentVictoryState != WarpartyPlayer.VictoryState.VS_Playing)
        {
            return iCurrentFood;
        }

        int oldValue = m_iCurrentFood;

        // The result is clamped to the live maximum. Example: current 40, delta -60 and max 100
        // give 0, and the event reports (40, 0).
        m_iCurrentFood = Mathf.Clamp(iCurrentFood + delta, 0, iMaxFood);

        EventOnFoodChange.Invoke(oldValue, m_iCurrentFood);

        return iCurrentFood;
    }

    public void SetFoodAmount(int amount, bool isRestarting = false)
    {
        // isRestarting skips the playing-state check. A missing player component also lets the set
        // go through. The event fires even when the amount does not change.
        if (!isRestarting && oPlayer && oPlayer.eCurrentVictoryState != WarpartyPlayer.VictoryState.VS_Playing)
        {
            return;
        }

        int oldValue = m_iCurrentFood;

        m_iCurrentFood = Mathf.Clamp(amount, 0, iBaseMaxFood);

        EventOnFoodChange.Invoke(oldValue, m_iCurrentFood);
    }

    public int ChangeCrystalAmount(int delta)
    {
        if (!WarpartyNetworkBehaviour.isServer)
        {
            Debug.LogWarning("Attempted to call ChangeCrystalAmount on a non-master client");
            return iCurrentCrystal;
        }

        if (delta == 0)
        {
            return iCurrentCrystal;
        }

        // Unlike the food version, a missing player component does not block the change here.
        if (oPlayer && oPlayer.eCurrentVictoryState != WarpartyPlayer.VictoryState.VS_Playing)
        {
            return iCurrentCrystal;
        }

        int oldValue = m_iCurrentCrystal;

        m_iCurrentCrystal = Mathf.Clamp(iCurrentCrystal + delta, 0, iMaxCrystal);

        EventOnCrystalChange.Invoke(oldValue, m_iCurrentCrystal);

        return iCurrentCrystal;
    }

    public void SetCrystalAmount(int amount, bool isRestarting = false)
    {
        if (!isRestarting && oPlayer && oPlayer.eCurrentVictoryState != WarpartyPlayer.VictoryState.VS_Playing)
        {
            return;
        }

        int oldValue = m_iCurrentCrystal;

        m_iCurrentCrystal = Mathf.Clamp(amount, 0, iBaseMaxCrystal);

        EventOnCrystalChange.Invoke(oldValue, m_iCurrentCrystal);
    }

    [PunRPC]
    protected void PUNRpcSetMaxCrystal(int crystal)
    {
        // Only non-server receivers apply the value. SetMaxCrystal sends the RPC only on the
        // server, so a client applying it does not send it again.
        if (!WarpartyNetworkBehaviour.isServer)
            SetMaxCrystal(crystal);
    }
    public void SetMaxCrystal(int crystal)
    {
        // An unchanged value is neither written nor sent.
        if (m_iMaxCrystal != crystal)
        {
            m_iMaxCrystal = crystal;

            if (WarpartyNetworkBehaviour.isServer)
                RPC("PUNRpcSetMaxCrystal", crystal);
        }
    }

    [PunRPC]
    protected void PUNRpcSetMaxFood(int food)
    {
        // Same rule as the crystal RPC: only clients apply the value, and they never send it on.
        if (!WarpartyNetworkBehaviour.isServer)
            SetMaxFood(food);
    }
    public void SetMaxFood(int food)
    {
        if (m_iMaxFood != food)
        {
            m_iMaxFood = food;

            if (WarpartyNetworkBehaviour.isServer)
                RPC("PUNRpcSetMaxFood", food);

        }
    }
    #endregion Getter/Setter
}
