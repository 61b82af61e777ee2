/*
 * A component with no members, so it adds no behaviour to its GameObject.
 */
using Photon.Pun;
using PhotonHashtable = ExitGames.Client.Photon.Hashtable;
using UnityEngine;

public class UnitCaptureManager : MonoBehaviour
{

}
