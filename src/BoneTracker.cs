using UnityEngine;
using UnityEngine.Events;

/// <summary>
///  Bone Tracker is tiny piece of the RTS Core
/// That will track a bone and attach a transform to a model.
/// </summary>
public class BoneTracker : MonoBehaviour {

	/// <summary>
	/// When this is gone the tracker destroys its own object on its next check.
	/// </summary>
	public Transform  oTransformTracker;
	public Vector3 oOffset;
	public BaseEntity oAttachedEntity;
	int MaxWaitUntilFrameUpdate = 30;

	int FrameToUpdate;
	int CurrentFrameUpdate;

	private Renderer m_oRenderer;
	public Renderer oRenderer {
		get
		{
			return m_oRenderer;
		}
	}

	void Awake()
	{
		// A random interval from 0 to 29 frames spreads updates across many trackers. At 0 the
		// tracker updates every frame.
		FrameToUpdate = Random.Range(0,MaxWaitUntilFrameUpdate);
		m_oRenderer = GetComponent<Renderer>();
	}

	/// <summary>
	/// This will link two Bone trackers together
	/// So the same amount of frames are skipped between them.
	/// </summary>
	/// <param name="other"></param>
	public void SyncUpdateWithOther(BoneTracker other)
	{
		if(other)
		{
			FrameToUpdate= other.FrameToUpdate;
		}
	}
	void Update()
	{
		CurrentFrameUpdate ++ ;
		if(CurrentFrameUpdate >= FrameToUpdate)
		{
			CurrentFrameUpdate = 0;
			if(oTransformTracker != null)
			{
				// Position only follows the bone while the entity is moving, to save work when it
				// stands still.
				if(oAttachedEntity && oAttachedEntity.MovementSpeed >0)
				{
					transform.position = oTransformTracker.position + oOffset;
				}
			}else{
				Destroy(gameObject);
			}
		}//end currentframeupdate

	}




}
