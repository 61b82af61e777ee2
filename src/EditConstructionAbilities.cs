/*
 * Keeps one construction-ability list for a single entity type and, every frame, assigns that same
 * list object to the local player's matching ability collections.
 * AddConstructionAbilitiesWithIndex appends the abilities tagged with an index to that list and
 * pushes it at once to matching entities, flagging the selection UI for a refresh. Because the
 * same list object is shared, later additions are visible to every collection that holds it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

[Serializable]
public class AddableConstructionAbilities
{
	/// <summary>
	/// Several entries may share an index, and all of them are added together.
	/// </summary>
	[SerializeField] public int Index;
	[SerializeField] public BaseConstructionAbility ConstructionAbility;
}

// Construction ability manager with ability additions
[Serializable]
public class EditConstructionAbilities : MonoBehaviour
{
	/// <summary>
	/// Stays null until a LevelGameState exists, and Update keeps retrying until it is set.
	/// </summary>
	private WarpartyPlayer     player;

	[SerializeField] public UnitEntityType EntityTypeToAffect;
	[SerializeField] public List<BaseConstructionAbility> AbilityDescriptions = new List<BaseConstructionAbility>();

	[SerializeField] public List<AddableConstructionAbilities> AddableAbilities = new List<AddableConstructionAbilities>();

	private void Start()
	{
		if(LevelGameState.Instance != null)
		{
			player = WarpartyPlayer.Local;
		}
	}

	public void Update()
	{
		if (player == null && LevelGameState.Instance != null)
		{
			player = WarpartyPlayer.Local;
		}

		if (player == null)
		{
			return;
		}

		foreach (EntityConstructionAbilityCollectionComponent abilityCollection in LevelCollectionManager.Instance.GetAllComponentsOwnedBy<EntityConstructionAbilityCollectionComponent>(player))
		{
			if(abilityCollection == null || abilityCollection.oEntity == null)
			{
				continue;
			}

			if (abilityCollection.oEntity.UnitEntityType == EntityTypeToAffect)
			{
				// This is a reference comparison, so each collection is reassigned and rebuilt
				// once, not every frame.
				if(abilityCollection.aAbilityDescriptions != AbilityDescriptions)
				{
					abilityCollection.aAbilityDescriptions = AbilityDescriptions;

					abilityCollection.UpdateConstruction();
				}
			}
		}
	}

	// Triggers for ability additions
	public void AddConstructionAbilitiesWithIndex(int index)
	{
		if (player == null)
		{
			Debug.LogWarning("player == null inside AddConstructionAbilitiesWithIndex() " + index);
			return;
		}

		foreach (AddableConstructionAbilities ability in AddableAbilities)
		{
			if(ability.Index == index)
			{
				// Nothing prevents duplicates, so calling twice with the same index adds the
				// abilities twice.
				AbilityDescriptions.Add(ability.ConstructionAbility);
			}
		}

		// Update does not rebuild here, because the list reference is unchanged, so matching
		// entities reached through their health components are rebuilt explicitly.
		foreach (EntityHealthComponent healthComponent in LevelCollectionManager.Instance.GetAllComponentsOwnedBy<EntityHealthComponent>(player))
		{
			if(healthComponent == null || healthComponent.oEntity == null)
			{
				continue;
			}

			EntityConstructionAbilityCollectionComponent abilityCollection = healthComponent.oEntity.AbilityCollection;
			if (abilityCollection && healthComponent.oEntity.UnitEntityType == EntityTypeToAffect)
			{
				abilityCollection.aAbilityDescriptions = AbilityDescriptions;
				abilityCollection.UpdateConstruction();
				SelectionInfoUI.ShouldRefreshSelection = true;
				ActionButtonPanelUI.ShouldRefreshSelection = true;
			}
		}
	}
}
