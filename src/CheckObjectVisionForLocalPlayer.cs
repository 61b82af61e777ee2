/*
 * Hides or shows every renderer, particle system and projector under this object according to the
 * local player's visibility, and does nothing outside clients. Start looks for a BaseEntity owner
 * on this object or on up to six ancestors. With an owner, the object follows the owner's
 * bIsVisible flag every frame; without one, it tests its own ground position every
 * LongCheckVisibilityTime seconds. Update calls SetRenderers only when the state changes, while
 * Start and CheckIsVisible always apply it.
 */
using UnityEngine;

public class CheckObjectVisionForLocalPlayer : MonoBehaviour {

	#region Inspector
	public BaseEntity Owner;
	/// <summary>
	/// Seconds between point checks for objects without an owner. With 2, a check at Time.time 3.0
	/// is repeated once Time.time exceeds 5.0.
	/// </summary>
	public float LongCheckVisibilityTime = 2;
	#endregion

	#region vars
	private float _previousCheckTime;

	private bool _isActive = true;
	/// <summary>
	/// Last state applied to the renderers. Comparing against it avoids walking all the child
	/// components every frame.
	/// </summary>
	private bool _wasActive = true;
	#endregion

	/// <summary>
	/// Applies the given visibility immediately and unconditionally. Update replaces it with the
	/// owner's flag, or with the next timed point check, as soon as that value differs.
	/// </summary>
	public void CheckIsVisible(bool visible)
    {
		if (!WarpartyNetworkBehaviour.isClient)
				return;

		_isActive = visible;
		_wasActive = _isActive;
		SetRenderers(_wasActive);
	}

	// Use this for initialization
	void Start () {
		if (!WarpartyNetworkBehaviour.isClient)
			return;

		_previousCheckTime = Time.time;
		// The owner search checks this object first, then each ancestor in turn up to six levels,
		// and stops at the first BaseEntity found. The null checks stop it from stepping past the
		// root.
		if (!Owner)
		{
			Owner = gameObject.GetComponent<BaseEntity>();
		}
		if (!Owner && transform.parent)
		{
			Owner = transform.parent.GetComponent<BaseEntity>();
		}
		if (transform.parent != null)
        {
			if (!Owner && transform.parent.transform.parent)
			{
				Owner = transform.parent.transform.parent.GetComponent<BaseEntity>();
			}
			if (transform.parent.transform.parent != null)
			{
				if (!Owner && transform.parent.transform.parent.transform.parent)
				{
					Owner = transform.parent.transform.parent.transform.parent.GetComponent<BaseEntity>();
				}
				if (transform.parent.transform.parent.transform.parent != null)
				{
					if (!Owner && transform.parent.transform.parent.transform.parent.transform.parent)
					{
						Owner = transform.parent.transform.parent.transform.parent.transform.parent.GetComponent<BaseEntity>();
					}
					if (transform.parent.transform.parent.transform.parent.transform.parent != null)
					{
						if (!Owner && transform.parent.transform.parent.transform.parent.transform.parent.transform.parent)
						{
							Owner = transform.parent.transform.parent.transform.parent.transform.parent.transform.parent.GetComponent<BaseEntity>();
						}
						if (transform.parent.transform.parent.transform.parent.transform.parent.transform.parent != null && !Owner && transform.parent.transform.parent.transform.parent.transform.parent.transform.parent.transform.parent)
						{
							Owner = transform.parent.transform.parent.transform.parent.transform.parent.transform.parent.transform.parent.GetComponent<BaseEntity>();
						}
					}
				}
			}
		}

		if (!Owner)
		{
			Vector3 pos = this.transform.position;
			// Height is set to 0 so the check uses the ground position under the object.
			pos.y = 0;
			_isActive = Utility.IsPointVisibleForLocalPlayer(pos, 0f);
			_wasActive = _isActive;
			SetRenderers(_wasActive);
		}
		else
		{
			_isActive = Owner.bIsVisible;
			_wasActive = _isActive;
			SetRenderers(_wasActive);
		}
	}
	
	// Update is called once per frame
	void Update () {
		if (!WarpartyNetworkBehaviour.isClient)
			return;

		// With cheats enabled and the fog projector turned off, everything is forced visible and
		// the normal checks are skipped.
		if (Data.BuildTypeData.ActiveBuildType.CheatsEnabled && WarpartyPlayer.Local && WarpartyPlayer.Local.oRenderingManager
			&& WarpartyPlayer.Local.oRenderingManager.oFogOfWarProjector && !WarpartyPlayer.Local.oRenderingManager.oFogOfWarProjector.enabled)
        {
			_isActive = true;
			if (_isActive != _wasActive)
			{
				_wasActive = _isActive;
				SetRenderers(_wasActive);
			}

			return;
        }

		if (!Owner)
		{
			// Objects without an owner are re-tested only after LongCheckVisibilityTime, so they
			// can lag up to that long behind a change in visibility.
			if (Time.time - LongCheckVisibilityTime > _previousCheckTime)
			{
				_previousCheckTime = Time.time;
				Vector3 pos = this.transform.position;
				pos.y = 0;
				_isActive = Utility.IsPointVisibleForLocalPlayer(pos, 0f);
				if (_isActive != _wasActive)
				{
					_wasActive = _isActive;
					SetRenderers(_wasActive);
				}
			}
		}
		else
		{
			_isActive = Owner.bIsVisible;
			if (_isActive != _wasActive)
			{
				_wasActive = _isActive;
				SetRenderers(_wasActive);
			}
		}
	}

	public void SetRenderers(bool bEnabled)
	{
		// Passing true includes inactive children, so components under disabled objects are
		// toggled too. Particles are played or stopped rather than disabled, and each projector
		// has its whole GameObject toggled.
		foreach (Renderer r in this.GetComponentsInChildren<Renderer>(true))
		{
			if (r != null)
			{
				r.enabled = bEnabled;
			}
		}

		foreach (ParticleSystem particle in this.GetComponentsInChildren<ParticleSystem>(true))
		{
			if (bEnabled)
			{
				particle.Play();
			}
			else
			{
				particle.Stop();
			}
		}

		foreach (Projector particle in this.GetComponentsInChildren<Projector>(true))
		{
			particle.gameObject.SetActive(bEnabled);
		}
	}
}
