/*
 * Holds a networked on/off state that other actions toggle or set, and raises a change event
 * whenever Toggle or Set changes it.
 */
using UnityEngine;
using UnityEngine.Events;

public class EventSwitchChanged : UnityEvent<bool>
{}

public class TripwireSwitch : WarpartyNetworkBehaviour
{
    [Header("Switch settings")]
    public bool bState;

    public EventSwitchChanged EventOnSwitchChanged = new EventSwitchChanged();

    /// <summary>
    /// The writing side sends the state and the reading side overwrites its copy; a value received
    /// this way raises no change event.
    /// </summary>
    public override void OnPhotonSerializeView(Photon.Pun.PhotonStream stream, Photon.Pun.PhotonMessageInfo info)
    {
        base.OnPhotonSerializeView(stream, info);

        if(stream.IsWriting)
        {
            stream.SendNext(bState);
        }

        if(stream.IsReading)
        {
            bState = (bool)stream.ReceiveNext();
        }
    }

    public void Toggle()
    {
        bState = !bState;
        EventOnSwitchChanged.Invoke(!bState);
    }

    public void Set(bool bValue)
    {
        if(bValue != bState)
        {
            bState = bValue;
            EventOnSwitchChanged.Invoke(!bState);
        }
    }
}
