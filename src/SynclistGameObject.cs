/*
 * Keeps a network-synchronised list of GameObjects, writing each item with the network writer and
 * reading it back with ReadGameObject.
 */
using UnityEngine;
using UnityEngine.Networking;

public class SynclistGameObject : SyncList<GameObject>
{
	protected override GameObject DeserializeItem(NetworkReader reader)
	{
		return reader.ReadGameObject();
	}

	protected override void SerializeItem(NetworkWriter writer, GameObject item)
	{
		writer.Write(item);
	}

	public bool justABoolToBoolitsBoolyThings;
}
