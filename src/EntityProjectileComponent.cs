/*
 * Moves a projectile from its fixed spawn point toward the live centre of a target entity. When it
 * gets close enough, it applies the source weapon's auto-attack damage. Source and target must be
 * set before Start, normally through SetAllDamageHandleVariables, because Start tints materials
 * with the owner's team colour read from _source. On a hit, sound and particles play only while
 * visible, damage is dealt only where IsServer is set, and the object is destroyed in every case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EntityProjectileComponent : MonoBehaviour
{
	/// <summary>
	/// Disables child mesh renderers and stops and clears child particle systems. Clearing
	/// IsVisible also suppresses the hit sound and effects in HandleHit, but damage still applies.
	/// </summary>
	public void SetInvisible()
	{
		this.IsVisible = false;
		MeshRenderer[] componentsInChildren = base.GetComponentsInChildren<MeshRenderer>();
		ParticleSystem[] componentsInChildren2 = base.GetComponentsInChildren<ParticleSystem>();
		for (int i = componentsInChildren.Length - 1; i >= 0; i--)
		{
			componentsInChildren[i].enabled = false;
		}
		for (int j = componentsInChildren2.Length - 1; j >= 0; j--)
		{
			componentsInChildren2[j].Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
		}
	}

	public void SetOwner(EntityWeaponComponent owner)
	{
		this._source = owner;
	}

	public void SetTarget(BaseEntity target)
	{
		this._target = target;
	}

	private void Start()
	{
		// Collects every child renderer, including inactive ones. Particle renderers and a child
		// named after this object plus "_Outline" are left out.
		IEnumerable<Renderer> components = from e in base.gameObject.GetComponentsInChildren<Renderer>(true)
		where e.GetType() != typeof(ParticleSystemRenderer) && e.gameObject.name != base.name + "_Outline"
		select e;
		foreach (Renderer renderer in components)
		{
			foreach (Material material in renderer.materials)
			{
				if (material.shader == Data.LocalGameSettings.oModelShader || material.shader == Data.LocalGameSettings.oModelFillShader || material.shader == Data.LocalGameSettings.oModelCutoutShader || material.shader == Data.LocalGameSettings.TopFacingMasterMaterial || material.shader == Data.LocalGameSettings.EntityModelTransparent || material.shader == Data.LocalGameSettings.TopFacingMasterMaterialOpaque)
				{
					if (material.HasProperty("_TeamColor"))
					{
						// Reads the owner through _source, so SetOwner or
						// SetAllDamageHandleVariables must have run before Start.
						Color color = this._source.GetOwner().cPlayerColor;
						if (Cheats.HasCheatsEnabled && !Cheats.SilhouettesEnabled)
						{
							color.a = 0f;
						}
						material.SetColor("_TeamColor", color);
					}
					material.SetColor("_MainColor", Data.LocalGameSettings.cMainColor);
				}
			}
		}
	}

	public void SetAllDamageHandleVariables(EntityWeaponComponent source, BaseEntity target)
	{
		this._source = source;
		this._target = target;
		this._startPosition = base.transform.position;
		this._destination = this._target.GetCenterPosition();
		// Turns speed in units per second into a fraction of the path per second. Speed 2 over a
		// 10 unit distance gives 0.2, so Update reaches the end after five seconds.
		this.MovementSpeed /= Vector3.Distance(this._startPosition, this._destination);
		this._audioSource = base.gameObject.GetComponent<AudioSource>();
		if (!this._audioSource)
		{
			this._audioSource = base.gameObject.AddComponent<AudioSource>();
		}
	}

	private void Update()
	{
		if (this._source == null || this._target == null || (this._target != null && this._target.AnimatorHandler != null && this._target.AnimatorHandler.IsDead))
		{
			UnityEngine.Object.Destroy(base.gameObject);
			return;
		}
		// The end point follows the target each frame while the start stays fixed, so the path
		// stretches with the target's movement. Vector3.Lerp clamps any _lerpValue above 1 to the
		// end point.
		this._destination = this._target.GetCenterPosition();
		base.transform.LookAt(this._destination);
		this._lerpValue += this.MovementSpeed * Time.deltaTime;
		base.transform.position = Vector3.Lerp(this._startPosition, this._destination, this._lerpValue);
		// The hit threshold grows with the target's radius and is squared to compare with
		// sqrMagnitude. For example, 0.3 plus a radius of 0.7 gives 1.0, so a hit lands inside one
		// unit.
		float num = this.MinDistanceForHit + this._target.Radius;
		num *= num;
		if ((base.transform.position - this._destination).sqrMagnitude < num)
		{
			this.HandleHit();
		}
	}

	private void HandleHit()
	{
		if (this.IsVisible)
		{
			if (this.AttackHitSound.Length > 0 && this._audioSource)
			{
				int num = UnityEngine.Random.Range(0, this.AttackHitSound.Length);
				AudioSource.PlayClipAtPoint(this.AttackHitSound[num], base.transform.position, this._audioSource.volume);
			}
			// Impact particles spawn at the target's transform rather than the projectile's
			// position, and are skipped for targets with a building component. Each copy is
			// destroyed after ParticleLifeTime seconds.
			if (this.ParticleEffect.Length > 0 && this._target.BuildingComponent == null)
			{
				int num2 = UnityEngine.Random.Range(0, this.ParticleEffect.Length);
				UnityEngine.Object.Destroy(UnityEngine.Object.Instantiate<GameObject>(this.ParticleEffect[num2], this._target.transform.position, this._target.transform.rotation), this.ParticleLifeTime);
			}
		}
		if (this.IsServer && this._source && this._target)
		{
			this._source.GetAutoAttackDesc().HandleDamage(this._source, this._target, default(Vector3));
		}
		UnityEngine.Object.Destroy(base.gameObject);
	}

	public bool IsServer;

	[Header("Sound Fx Settings")]
	public AudioClip[] AttackHitSound;

	private AudioSource _audioSource;

	[Header("Particle Fx Settings")]
	public GameObject[] ParticleEffect;

	private BaseEntity _target;

	private EntityWeaponComponent _source;

	private float _lerpValue;

	private Vector3 _startPosition;

	private Vector3 _destination;

	[Header("Projectile settings")]
	public float MovementSpeed = 2f;

	public float MinDistanceForHit = 0.3f;

	public float ParticleLifeTime = 6f;

	private bool IsVisible = true;
}
