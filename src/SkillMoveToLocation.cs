using Photon.Pun;
using UnityEngine;

/// <summary>
/// A skill component that moves the casting unit
/// </summary>
public class SkillMoveToLocation : BaseSkillComponent {

	/// <summary>
	/// how fast the unit moves towards the cast location, in lerp progress per second
	/// </summary>
	public float fMoveSpeed;
	/// <summary>
	/// the delay between the cast being initiated and the unit actually moving
	/// </summary>
	public float fDelay;
	/// <summary>
	/// (optional) the effects to show once the unit reached their destination
	/// </summary>
	public GameObject ImpactObject;
	public float fTimeTillImpact;
	private float fDelayTimer;
	private bool bStartMoving;
	private Vector3 vMoveToLocation;
	private Vector3 vStartPosition;
	private float fLerpTime;
	

	/// <summary>
	/// Event that is triggered once the unit reached the cast location
	/// </summary>
	[Header("Events")]
	public EventSkillEvent EventOnImpact = new EventSkillEvent();

	/// <summary>
	/// ticks down the delay timer while we wait
	/// </summary>
	private void Update()
	{
		// Checked before moving, so impact fires on the frame after the lerp reaches 1.
		if(fLerpTime >= 1)
		{
			bStartMoving = false;
			EventOnImpact.Invoke();
			fLerpTime = 0;
		}
		if (bStartMoving)
		{
			// Movement starts only once fDelayTimer passes fDelay; the frame that reaches it still
			// returns.
			if(fDelay > fDelayTimer)
			{
				fDelayTimer += Time.deltaTime;
				return;
			}

			// Progress is fMoveSpeed per second, so a speed of 2 reaches the end in 0.5 seconds
			// after the delay.
			fLerpTime += fMoveSpeed * Time.deltaTime;

			// Lerp clamps progress to 1, so an overshoot still lands exactly on the destination.
			oSkill.oSkillUser.transform.position = Vector3.Lerp(vStartPosition, vMoveToLocation, fLerpTime);
		}
	}

	/// <summary>
	/// Moves the unit to the cast location.
	/// </summary>
	public void MoveToLocation()
	{
		//Server handles the initiation, clients will enforce it
		if (!isServer)
		{
			Debug.LogWarning("Attempted to call MoveToLocation on a non-master client");
			return;
		}

		//Tell the clients to start moving, then start moving on the server
		RpcStartMoveToLocation(oSkill.oSkillUser.transform.position, oSkill.vTargetLocation);

		StartMoveToLocation(oSkill.oSkillUser.transform.position, oSkill.vTargetLocation);
	}

	public void RpcStartMoveToLocation(Vector3 startPos, Vector3 EndPos)
	{
		RPC("PUNRpcStartMoveToLocation", startPos,EndPos);
	}

	[PunRPC]
	public void PUNRpcStartMoveToLocation(Vector3 startPos, Vector3 EndPos)
	{
		// The host already began moving directly, so it skips the RPC copy to avoid restarting.
		if (!isServer)
		{
			StartMoveToLocation(startPos,EndPos);
		}
	}

	protected void StartMoveToLocation(Vector3 startPos, Vector3 EndPos)
	{
		fDelayTimer = 0;
		fLerpTime = 0;
		bStartMoving = true;
		vStartPosition = startPos;
		vMoveToLocation = EndPos;
	}

	public void RpcImpactOnArrival(Vector3 moveToLocation)
	{
		RPC("PUNRpcImpactOnArrival", moveToLocation);
	}

	[PunRPC]
	public void PUNRpcImpactOnArrival(Vector3 moveToLocation)
	{
		GameObject oGO = Instantiate(ImpactObject, moveToLocation, ImpactObject.transform.rotation);
		// The spawned impact object is local to each peer and removed after 1.5 seconds.
		Destroy(oGO, 1.5f);
	}

	public void ImpactOnArrival()
	{
		// Only the host sends the RPC, and every peer spawns the impact object from it.
		if (isServer)
		{
			RpcImpactOnArrival(vMoveToLocation);

		}
	}
}
