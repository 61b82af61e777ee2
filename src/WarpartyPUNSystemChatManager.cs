/*
 * Broadcasts timeout warnings to every player's chat through a Photon RPC. A static accessor finds
 * the scene's manager on demand, and Init asks the game settings manager to initialize when none
 * is found. Each receiver builds a line from localized strings, putting the system tag first and
 * replacing [TIME] with the given number, then adds it to the local player's chat.
 */
using UnityEngine;
using Photon.Pun;

public class WarpartyPUNSystemChatManager : WarpartyNetworkBehaviour
{
    public enum GameTimoutMessage
    {
        AUTO_END_MINUTES,
        AUTO_END_SECONDS,
        AUTO_END,
    }

    static WarpartyPUNSystemChatManager _Instance;
    public static WarpartyPUNSystemChatManager Instance
    {
        get
        {
            if(_Instance == null)
            {
                // Searched once and cached; the search runs again only while the cached reference
                // is null or destroyed.
                _Instance = FindObjectOfType<WarpartyPUNSystemChatManager>();
            }

            return _Instance;
        }
        set
        {
            _Instance = value;
        }
    }

    public static WarpartyPUNSystemChatManager Init()
    {
        if(Instance == null)
        {
            WarpartyPUNGameSettingsManager.Init();
        }
        return Instance;
    }

    public static void SendSystemMessageToAll(GameTimoutMessage systemMessageType, int time)
    {
        // The RPC is addressed by method name, so the string must match the PunRPC method below;
        // the enum value and time are its arguments.
        Instance.RPC("PUNRpcSendMessageToALL", systemMessageType, time);
    }

    [PunRPC] public void PUNRpcSendMessageToALL(GameTimoutMessage systemMessageType, int time)
    {
        string SystemLine = "[" + Language.Get("SYSTEM").ToUpper() + "] ";

        switch (systemMessageType)
        {
            case GameTimoutMessage.AUTO_END_MINUTES:
                // With AUTO_END_MINUTES and time 5, every [TIME] in the localized text becomes 5.
                SystemLine += Language.Get("TIMEOUT_WARNING_MINUTES").Replace("[TIME]", time.ToString());
                break;
            case GameTimoutMessage.AUTO_END_SECONDS:
                SystemLine += Language.Get("TIMEOUT_WARNING_SECONDS").Replace("[TIME]", time.ToString());
                break;
            case GameTimoutMessage.AUTO_END:
                SystemLine += Language.Get("TIMEOUT_WARNING_END");
                break;
        }
        
        WarpartyPlayer.Local.PlayerChatManager.AddLineToChat(SystemLine, true);
    }
}
