/*
 * Creates one shared instance the first time Instance is read. Its match total can only be set
 * inside the class.
 */
using UnityEngine;

public class LobbyListManager
{
	private static LobbyListManager instance;

	public static LobbyListManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new LobbyListManager();
			}
			return instance;
		}
	}

	public int GlobalTotalAmountMatches { get; private set; }
}
