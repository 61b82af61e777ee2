/*
 * Declares an event type whose listeners receive two integer arguments.
 */
using static Data;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Photon.Pun;

public class EventResourceChange : UnityEvent<int, int>
{

}
