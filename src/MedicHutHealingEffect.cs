/*
 * Heals the units that GridSystem reports as heal targets around this object, once per BaseEffect
 * tick. Each tick, FindNearbyUnits collects in-range heal targets and HandleSpawningOfEntities
 * reconciles them with _AffectedEntitiesList. The server then adds fAmountOfHealing to each
 * affected entity's health. On clients each affected entity also carries a healing particle from
 * _effectsPool, which is deactivated and detached rather than destroyed when the entity leaves
 * range or dies, so it can be reused.
 */
using System.Collections.Generic;
using UnityEngine;

public class MedicHutHealingEffect : BaseEffect
{
  public GameObject oHealingParticle;
  public float fAmountOfHealing = 2f;
  public List<GameObject> _effectsPool = new List<GameObject>();

  /// <summary>
  /// Filled by FindNearbyUnits and emptied by HandleSpawningOfEntities within the same tick.
  /// </summary>
  protected List<BaseEntity> EntitiesWithinRangeList = new List<BaseEntity>();

  protected List<BaseEntity> AtkTargets = new List<BaseEntity>();
  protected List<BaseEntity> HealTargets = new List<BaseEntity>();

  #region BaseEffect implementation

  protected override void SharedUpdate()
  {
    base.SharedUpdate();
    // The range list must be filled before reconciliation consumes it, and healing then runs over
    // the reconciled list.
    FindNearbyUnits();

    HandleSpawningOfEntities();

    //healing
    if (isServer)
    {
      foreach (AffectedEntity affectEntity in _AffectedEntitiesList)
      {
        affectEntity.BaseEntity.HealthComponent.ChangeHealth(fAmountOfHealing, BaseEntityOfEffect, EDamageType.DT_None, false);
      }
    }
  }

  public override void OnNetworkDestroy()
  {
    base.OnNetworkDestroy();
    _AffectedEntitiesList.Clear();

    for (int i = _effectsPool.Count - 1; i >= 0; i--)
    {
      Destroy(_effectsPool[i]);
      _effectsPool.RemoveAt(i);
    }
  }

  #endregion

  #region Handle Spawning and Dying of Units
  protected void HandleSpawningOfEntities()
  {
    //remove entities out of range
    for (int i = _AffectedEntitiesList.Count - 1; i >= 0; i--)
    {
      // Entries still in range are taken out of EntitiesWithinRangeList, so after this loop it
      // holds only entities that are new this tick.
      if (!EntitiesWithinRangeList.Contains(_AffectedEntitiesList[i].BaseEntity))
      {
        if (isClient)
        {
          _AffectedEntitiesList[i].BaseEntity.EventOnDeath.RemoveListener(RemoveUnitFromList);
          _AffectedEntitiesList[i].ParticleEffect.SetActive(false);
          _AffectedEntitiesList[i].ParticleEffect.transform.parent = null;
          _AffectedEntitiesList[i].ParticleEffect = null;
        }
        _AffectedEntitiesList.RemoveAt(i);
      }
      else
      {
        EntitiesWithinRangeList.Remove(_AffectedEntitiesList[i].BaseEntity);
      }
    }

    _AffectedEntitiesList.Capacity += EntitiesWithinRangeList.Count; //prepare the List so it doesn't need resizing
    // For example, affected {A, B} and in range {B, C} drops A, keeps B, and adds C here.
    for (int i = 0; i < EntitiesWithinRangeList.Count; i++)
    {
      AffectedEntity oAffectedEntity = new AffectedEntity { BaseEntity = EntitiesWithinRangeList[i] };

      if (isClient)
      {
        // The death listener lets a dying unit leave the list before the next tick.
        oAffectedEntity.BaseEntity.EventOnDeath.AddListener(RemoveUnitFromList);
        oAffectedEntity.ParticleEffect = GetFreeHealingParticle();
        // The particle starts hidden if the unit is not visible when it is added.
        oAffectedEntity.ParticleEffect.SetActive(oAffectedEntity.BaseEntity.bIsVisible);

        oAffectedEntity.ParticleEffect.transform.position = oAffectedEntity.BaseEntity.transform.position + ParticleSpawnOffset;
        oAffectedEntity.ParticleEffect.transform.rotation = oHealingParticle.transform.rotation;
        // Parenting to the unit makes the particle follow it.
        oAffectedEntity.ParticleEffect.transform.parent = oAffectedEntity.BaseEntity.transform;
      }
      _AffectedEntitiesList.Add(oAffectedEntity);

    }
    EntitiesWithinRangeList.Clear();
  }

  private void RemoveUnitFromList(BaseEntity entity, BaseEntity killer)
  {
    for (int i = _AffectedEntitiesList.Count - 1; i >= 0; i--)
    {
      if (_AffectedEntitiesList[i].BaseEntity == entity)
      {
        _AffectedEntitiesList[i].BaseEntity.EventOnDeath.RemoveListener(RemoveUnitFromList);

        _AffectedEntitiesList[i].ParticleEffect.SetActive(false);
        _AffectedEntitiesList[i].ParticleEffect.transform.parent = null;
        _AffectedEntitiesList[i].ParticleEffect = null;

        _AffectedEntitiesList.RemoveAt(i);
        break;
      }
    }
  }

  private GameObject GetFreeHealingParticle()
  {
    int i;
    // Scanning from the end lets destroyed pool entries be removed during the loop; an inactive
    // particle counts as free.
    for (i = _effectsPool.Count - 1; i >= 0; i--)
    {
      if (_effectsPool[i] == null)
      {
        _effectsPool.RemoveAt(i); //this was once regenerated (scene restart)
        continue;
      }
      if (!_effectsPool[i].activeSelf)
      {
        _effectsPool[i].SetActive(true);
        return _effectsPool[i];
      }
    }
    GameObject newEffect = GameObject.Instantiate(oHealingParticle);
    _effectsPool.Add(newEffect);
    return newEffect;
  }


  #endregion

  protected void FindNearbyUnits()
  {
    int x;
    // The cast binds before the division, so an x of 23.7 becomes 23 and then 4 by integer
    // division.
    x = (int)transform.position.x / 5;

    int y;
    y = (int)transform.position.z / 5;

    AtkTargets.Clear();
    HealTargets.Clear();

    GridSystem.FindAllUnitsWithinRange(x, y, BaseEntityOfEffect, fRange, ref AtkTargets, ref HealTargets);
    for (int i = 0; i < HealTargets.Count; i++)
    {
      // Squared lengths are compared to avoid a square root: with fRange 5, the squared distance
      // must be below 25.
      if ((HealTargets[i].transform.position - BaseEntityOfEffect.transform.position).sqrMagnitude < fRange * fRange)
      {
        EntitiesWithinRangeList.Add(HealTargets[i]);
      }
    }
  }
}
