/*
 * Declares a Unity component, which the discovery class fetches with GetComponent from its own
 * GameObject.
 */
using PhotonHashtable = ExitGames.Client.Photon.Hashtable;
using System.Collections;
using UnityEngine;

public class WarpartyNetworkManager : MonoBehaviour
{
}
