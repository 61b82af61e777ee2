/*
 * Builds the Photon room property table; it holds one entry, the application version under the
 * Version key.
 */
using Photon.Pun;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public static class WarpartyPUNRoomProperties
{
    public const string Elo = "Elo";
    public const string EloMargin = "EloMargin";
    public const string Version = "Version";

    public static Hashtable GetPropHashtable(int Elo, int EloMargin)
    {
        Hashtable ht = new Hashtable();
        ht.Add(Version, Application.version);
        return ht;
    }
}
