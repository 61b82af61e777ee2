using UnityEngine;
using UnityEngine.Networking;
using static SteamConnect;

//Poor mans hook into the mysterious NetworkLobbyManager.
//Used to get access to the correct prefabs the player chose in the lobby.
public class NetworkLobbyHook : MonoBehaviour
{
	//This hook allows you to edit the properties of Game Player just before the game starts and encapsulate all of the data needed into a class.
	public void OnLobbyServerSceneLoadedForPlayer(NetworkManager manager, GameObject lobbyPlayer, GameObject gamePlayer)
	{
		WarpartyLobbyPlayer wp  = lobbyPlayer.GetComponent<WarpartyLobbyPlayer>();  wp.SetUIVisible(false);
		WarpartyPlayer gp       = gamePlayer.GetComponent<WarpartyPlayer>();

		if(  wp.factionType == ChooseFactionType.FactionType_Random  )
		{
			// Random.Range with ints excludes the upper bound, so max 2 picks only Mika or Char,
			// and 3 adds Suzn.
			int max = 2;
			if (Data.ActiveBuildType.SageEnabled) { max = 3; }
			switch ( Random.Range(0, max) )
			{
				case 0: { wp.factionType = ChooseFactionType.FactionType_FactionMika; break; }
				case 1: { wp.factionType = ChooseFactionType.FactionType_FactionChar; break; }
				case 2: { wp.factionType = ChooseFactionType.FactionType_FactionSuzn; break; }
			}
		}

		//Pass the lobby player's settings on to the game player
		if ( gp != null ) { gp.HookPlayerSettings( wp.name, wp.characterID, wp.profileID, wp.playerColorIndex, wp.teamNumber, wp.eloScore, wp.factionType, wp.spawnLocationIndex, wp.isPlayingRanked); }

		//Delete the lobby player
		NetworkServer.Destroy(lobbyPlayer);
	}
}
