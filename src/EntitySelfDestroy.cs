/*
 * On the server, waits fTimeTillSelfDestruct seconds, then cleans up the owning entity if it still
 * exists.
 */
using System.Collections;
using UnityEngine;

public class EntitySelfDestroy : BaseEntityComponent
{
	public override void OnStartServer()
	{
		base.OnStartServer();
		base.StartCoroutine(this.KillEntity());
	}

	private IEnumerator KillEntity()
	{
		WaitForSeconds CoroutineDelay = new WaitForSeconds(this.fTimeTillSelfDestruct);
		yield return CoroutineDelay;
		if (this.oEntity)
		{
			this.oEntity.CleanupEntity(null, true);
		}
		yield break;
	}

	/// <summary>
	/// Delay in seconds, serialized under the EntitySelfDestroy tag.
	/// </summary>
	[SerializationTag("EntitySelfDestroy")]
	[Tooltip("Self destruction timer")]
	public float fTimeTillSelfDestruct = 5f;
}
