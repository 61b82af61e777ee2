/*
 * Tracks a per-player loading state for everyone in the current Photon room so callers can wait
 * until every player has finished loading. UpdateConnectionDescriptions rebuilds the static list
 * from PhotonNetwork.PlayerList, and the bulk setters and CheckConnectionFlags refresh it before
 * use. A flag can carry a start time; a player who is still unset more than five seconds after
 * that time has its connection cleared and is skipped from then on. CheckConnectionFlags resets
 * every timestamp to -1 once all remaining players pass.
 */
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

public static class WarpartyPUNConnectionFlags
{
    public enum ConnectionFlag
    {
        FINISHED_LOADING
    }

    /// <summary>
    /// Per-player record; both dictionaries are pre-filled for every ConnectionFlag value, so the
    /// indexer reads in the getters never miss a key.
    /// </summary>
    public class ConnectionDesc
    {
        public Player connection;

        public bool serverConnection;

        public Dictionary<ConnectionFlag, bool> connectionFlags = new Dictionary<ConnectionFlag, bool>
        {
            { ConnectionFlag.FINISHED_LOADING, false }
        };

        /// <summary>
        /// -1 means no timeout is running for that flag; CheckConnectionFlags only times out a
        /// player when this is above 0.
        /// </summary>
        public Dictionary<ConnectionFlag, float> connectionFlagTimestamps = new Dictionary<ConnectionFlag, float>
        {
            { ConnectionFlag.FINISHED_LOADING, -1f }
        };

        public bool GetConnectionFlag(ConnectionFlag flag)
        {
            return connectionFlags[flag];
        }

        public void SetConnectionFlag(ConnectionFlag flag, bool value)
        {
            connectionFlags[flag] = value;
        }

        public float GetConnectionFlagTimestamp(ConnectionFlag flag)
        {
            return connectionFlagTimestamps[flag];
        }

        public void SetConnectionFlagTimestamp(ConnectionFlag flag)
        {
            // Records unscaled seconds since the application started, so pausing or scaling game
            // time does not delay the timeout.
            connectionFlagTimestamps[flag] = Time.realtimeSinceStartup;
        }

        public void SetConnectionFlagTimestamp(ConnectionFlag flag, float value)
        {
            connectionFlagTimestamps[flag] = value;
        }
    }

    private static List<ConnectionDesc> connectionDescriptions = new List<ConnectionDesc>();

    private const float connectionFlagCheckTimeoutDisconnectTime = 5f;

    /// <summary>
    /// Returns false as soon as one live player lacks the flag and has not timed out. Example:
    /// timestamp 10, now 16; since 10 + 5 &lt; 16, that player's connection is set to null and the
    /// loop moves on.
    /// </summary>
    public static bool CheckConnectionFlags(ConnectionFlag flag)
    {
        UpdateConnectionDescriptions();
        foreach (ConnectionDesc connectionDescription in connectionDescriptions)
        {
            if (connectionDescription != null && connectionDescription.connection != null && !connectionDescription.GetConnectionFlag(flag))
            {
                if (connectionDescription.GetConnectionFlagTimestamp(flag) > 0f && connectionDescription.GetConnectionFlagTimestamp(flag) + connectionFlagCheckTimeoutDisconnectTime < Time.realtimeSinceStartup)
                {
                    connectionDescription.connection = null;
                    continue;
                }
                return false;
            }
        }
        // Only reached when every record passed; this clears the timeout clocks for the next round
        // and refreshes the list again.
        SetConnectionFlagTimestamp(flag, -1f);
        return true;
    }

    /// <summary>
    /// Does not refresh the list. Returns true only when no tracked record holds a connection that
    /// Photon reports as active.
    /// </summary>
    public static bool CheckConnectionReady()
    {
        foreach (ConnectionDesc connectionDescription in connectionDescriptions)
        {
            if (connectionDescription != null && connectionDescription.connection != null && !connectionDescription.connection.IsInactive)
            {
                return false;
            }
        }
        return true;
    }

    public static void SetConnectionFlags(ConnectionFlag flag, bool value)
    {
        UpdateConnectionDescriptions();
        foreach (ConnectionDesc connectionDescription in connectionDescriptions)
        {
            if (connectionDescription != null)
            {
                connectionDescription.SetConnectionFlag(flag, value);
            }
        }
    }

    public static void SetConnectionFlagTimestamp(ConnectionFlag flag, float value)
    {
        UpdateConnectionDescriptions();
        foreach (ConnectionDesc connectionDescription in connectionDescriptions)
        {
            if (connectionDescription != null)
            {
                connectionDescription.SetConnectionFlagTimestamp(flag, value);
            }
        }
    }

    public static void SetConnectionFlagTimestamp(ConnectionFlag flag)
    {
        SetConnectionFlagTimestamp(flag, Time.realtimeSinceStartup);
    }

    /// <summary>
    /// Pairs list slots with players by index, not by identity. Example: players [A, B] and an
    /// empty list give [null], then [descA], then [descA, null], then [descA, descB].
    /// </summary>
    public static void UpdateConnectionDescriptions()
    {
        Player[] currentPlayers = PhotonNetwork.PlayerList;
        // Drops records whose player has left the room; records whose connection was cleared by a
        // timeout are kept.
        connectionDescriptions.RemoveAll((ConnectionDesc d) => d != null && d.connection != null && System.Array.IndexOf(currentPlayers, d.connection) < 0);
        for (int i = 0; i < PhotonNetwork.PlayerList.Length; i++)
        {
            Player player = PhotonNetwork.PlayerList[i];
            // Pads with nulls so index i exists before it is read or written.
            while (i >= connectionDescriptions.Count)
            {
                connectionDescriptions.Add(null);
            }
            ConnectionDesc connectionDesc = connectionDescriptions[i];
            if (player != null && connectionDesc == null)
            {
                connectionDescriptions[i] = new ConnectionDesc
                {
                    connection = player
                };
            }
            else if (player == null && connectionDesc != null)
            {
                connectionDescriptions[i] = null;
            }
        }
        // Removes any slots left empty, so the other methods see no null entries after a refresh.
        connectionDescriptions.RemoveAll((ConnectionDesc d) => d == null);
    }

    /// <summary>
    /// Does not refresh first, so a player not yet in the list is silently ignored.
    /// </summary>
    public static void SetFlagForConnection(Player conn, ConnectionFlag flag, bool value)
    {
        foreach (ConnectionDesc connectionDescription in connectionDescriptions)
        {
            if (connectionDescription.connection == conn)
            {
                connectionDescription.SetConnectionFlag(flag, value);
            }
        }
    }
}
