/*
 * An AIPlayer subtype that adds no members of its own.
 */
using UnityEngine;
using Photon.Realtime;
using PhotonHashtable = ExitGames.Client.Photon.Hashtable;

public class CaptureAI : AIPlayer {}
