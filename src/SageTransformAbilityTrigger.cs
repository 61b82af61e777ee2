/*
 * While active, it replaces a random group of the local player's entities that match a bitmask
 * with random prefabs from PossibleTransformations, every TimeBetweenTransforms seconds. Each
 * replacement is created with no owner and plays an effect. On HARD and VERY_HARD the last prefab,
 * the T-rex, can be chosen with a set percent chance. The static transformedUnits list records
 * created units, is pruned of dead ones each round and is cleared on Start.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public class SageTransformAbilityTrigger : CampaignActionTrigger
{
    /// <summary>
    /// Static, so it is shared by every instance and cleared by each one's Start.
    /// </summary>
    public static List<BaseEntity> transformedUnits = new List<BaseEntity>();
    public List<BaseEntity> PossibleTransformations = new List<BaseEntity>();
    /// <summary>
    /// Used as an inclusive range through Random.Range(min, max + 1): 3 and 5 give 3, 4 or 5.
    /// </summary>
    public int MinimumAmountToTransform = 3;
    public int MaximumAmountToTransform = 5;

    public bool IsActive = false;

    public float TimeBetweenTransforms = 60;
    /// <summary>
    /// Chances in percent of keeping a drawn T-rex.
    /// </summary>
    public float HardTRexChance = 10;
    public float VeryHardTRexChance = 30;

    public bool TransformOnEnable = false;

    public GameObject EffectToPlayOnTransform;

    [BitMask(typeof(UnitEntityType))]
    public UnitEntityType EntityTypeToTransform;

    private float _timer = 0;

    float _timeToDestroyEffect = 5.0f;

    private bool _allowsTrexSpawn;
    private float _tRexChance = 10;

    private bool _isCarnage = false;

    private void Start()
    {
        transformedUnits.Clear();

        _allowsTrexSpawn = LobbySettingsHook.CampaignDifficulty == AI_PlayerManager.DifficultyLevel.HARD_AI ||
                           LobbySettingsHook.CampaignDifficulty == AI_PlayerManager.DifficultyLevel.VERY_HARD_AI;

        // Other difficulties get the VERY_HARD value, but it is never read because
        // _allowsTrexSpawn is false for them.
        _tRexChance = LobbySettingsHook.CampaignDifficulty == AI_PlayerManager.DifficultyLevel.HARD_AI ? HardTRexChance : VeryHardTRexChance;
    }

    public override void ExecuteAction()
    {
        // When switching on, an immediate round can run before the timer starts.
        if (TransformOnEnable && !IsActive)
        {
            TransformUnits();
        }

        IsActive = !IsActive;
    }

    public void Update()
    {
        if (IsActive)
        {
            _timer += Time.deltaTime;
        }

        if (_timer >= TimeBetweenTransforms)
        {
            _timer = 0;
            TransformUnits();
        }
    }

    private void TransformUnits()
    {
        // Units that have died or been destroyed are dropped before the new ones are added.
        transformedUnits.RemoveAll(x => x == null || x.HealthComponent.GetHealth() <= 0);

        if(PossibleTransformations.Count <= 0)
        {
            Debug.Log("Trying to transform units without setting Possible Transformations!");
            return;
        }

        List<BaseEntity> pEntities = LevelCollectionManager.Instance.GetPlayerEntities(WarpartyPlayer.Local);

        if (pEntities.Count <= 0)
        {
            return;
        }

        List<BaseEntity> foundPossibleEntities = pEntities.FindAll(x => Utility.CompareSourceToBitmask(x.UnitEntityType, EntityTypeToTransform));

        if (foundPossibleEntities.Count <= 0)
        {
            return;
        }

        // The amount is capped at the number of candidates: a roll of 5 with only 2 candidates
        // gives 2.
        int transformAmount = UnityEngine.Random.Range(MinimumAmountToTransform, MaximumAmountToTransform + 1);

        if (transformAmount > foundPossibleEntities.Count)
        {
            transformAmount = foundPossibleEntities.Count;
        }


        List<BaseEntity> foundEntities = new List<BaseEntity>();
        //Get a possible amount of entities with no overlapping
        for (int i = 0; i < transformAmount; i++)
        {
            // The int Range excludes its upper bound, so this draws from 0 to Count - 2; with one
            // candidate left, Range(0, 0) returns 0. Removing each pick stops repeats.
            int ranNum = UnityEngine.Random.Range(0, foundPossibleEntities.Count - 1);
            foundEntities.Add(foundPossibleEntities[ranNum]);
            foundPossibleEntities.RemoveAt(ranNum);
        }

        foreach (BaseEntity entity in foundEntities)
        {
            // A null entry ends the whole round, so the remaining entities stay as they are.
            if (entity == null)
            {
                Debug.Log("Trying to transform a null object!");
                return;
            }

            int ranTransformIndex = 0;

            if (!_allowsTrexSpawn)
            {
                // This excludes the last entry, the T-rex: with 4 prefabs, indices 0 to 2.
                ranTransformIndex = UnityEngine.Random.Range(0, PossibleTransformations.Count - 1);
            }
            else
            {
                ranTransformIndex = UnityEngine.Random.Range(0, PossibleTransformations.Count);

                //Trex is last in the list
                if (ranTransformIndex == PossibleTransformations.Count - 1)
                {
                    // The T-rex is kept when the roll is at most _tRexChance. A chance of 10 keeps
                    // rolls 0 to 10, which is 11 of 100. Otherwise the pick is redrawn among the
                    // other prefabs.
                    int chance = UnityEngine.Random.Range(0, 100);

                    if (chance > _tRexChance)
                    {
                        ranTransformIndex = UnityEngine.Random.Range(0, PossibleTransformations.Count - 1);
                    }
                }
            }

            // The null owner leaves the replacement unowned.
            BaseEntity transformedUnit = Utility.CreateEntity<BaseEntity>(entity.transform.position,
                entity.transform.rotation,
                PossibleTransformations[ranTransformIndex],
                null);

            if(transformedUnit == null)
            {
                Debug.Log("Failed to spawn transformed unit!");
                return;
            }

            transformedUnits.Add(transformedUnit);

            // The original entity is removed only after its replacement exists.
            entity.CleanupEntity();

            GameObject go = Instantiate(EffectToPlayOnTransform, transformedUnit.transform.position, EffectToPlayOnTransform.transform.rotation);

            Destroy(go, _timeToDestroyEffect);
        }
    }
}
