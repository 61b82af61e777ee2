/*
 * Drives a building's local visuals and its effect on its owner's population cap. Update spins an
 * optional selection marker around its vertical axis. Server-side post-ownership setup hooks the
 * entity's death event, so the owner's cap is recalculated both at setup and on death. Client-side
 * setup draws a team-colored construction-range ring. When a building is destroyed with no health
 * left, OnDestroy spawns short-lived, team-colored rubble, and GetMeshes and SerializeStats export
 * render and stat data.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using System;

/// <summary>
/// This component is the base class for all components that are a structure or a building.
/// </summary>
[RequireComponent(typeof(CapsuleCollider))]
public class EntityBuildingComponent : BaseEntityComponent
{
    /// <summary>
    /// Stores the human population value for this Building.
    /// </summary>
    public int PopulationCost;

    #region Variables
    //Selection Marker
    private bool _hasMarker;
    private Transform vSelectionMaker;
    /// <summary>
    /// Accumulated yaw in degrees; Update only ever adds to it and nothing here resets it.
    /// </summary>
    private float fRotationY;
    #endregion

    #region Settings
    [Tooltip("How efficient is this basic building")]
    [Header("Entity_Building Settings")]
    public EfficiencyStatList oBaseEfficiencyStats;

    [Tooltip("The rubble that should be created when this building is destroyed")]
    public GameObject oRebuildableRubble;

    public Texture2D oTexBuildEdge;

    [Tooltip("How much does the cap on units for your warparty increase after placing this building")]
    [SerializationTag("Entity_Building")]
	public int iWarpartyIncreaseForBuilding = 2;
	#endregion

	#region Setters/Getters

	/// <summary>
	/// Assign through this setter so _hasMarker stays in step; setting null stops the rotation in
	/// Update.
	/// </summary>
	public Transform SelectionMaker
    {
        get
        {
            return vSelectionMaker;
        }

        set
        {
            vSelectionMaker = value;
            _hasMarker = vSelectionMaker != null;
        }
    }


    #endregion

    /// <summary>
    /// Rotation speed is 360 divided by the seconds per turn, per second. For example, with 4
    /// seconds per turn at 60 fps, each frame adds 90 * 0.0167, about 1.5 degrees.
    /// </summary>
    void Update()
    {
        //If we have a marker, then rotate it!
        if (_hasMarker)
        {
            //Change how fast the selection marker rotates
            fRotationY += (360f / WarpartySettings.fProjectionSecondPerRotations) * Time.deltaTime;
            // X and Z are read back from the marker so only its yaw changes.
            vSelectionMaker.eulerAngles = new Vector3(vSelectionMaker.eulerAngles.x, fRotationY, vSelectionMaker.eulerAngles.z);
        }
    }

    /// <summary>
    /// Immediately called after the entity is called on the server.
    /// When overwriting this function, please consider any inheritance you may have on older versions of this function.
    /// </summary>
    public override void ServerPostOwnershipInit()
    {
        // On a non-server this logs and returns before the base call and the death listener, so
        // nothing is registered.
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call ServerPostOwnershipInit on a non-master client");
            return;
        }

        base.ServerPostOwnershipInit();

        // Each call adds another listener, so repeated setup would recalculate the cap more than
        // once per death.
        oEntity.EventOnDeath.AddListener(OnEntityDied);

        // Ownerless buildings, such as one DebugEntity sets up with a null owner, skip the cap
        // recalculation.
        if(GetOwner() != null)
        {
            GetOwner().oPopManager.RecalculatePopulationCap();
        }
    }


    /// <summary>
    /// Immediately called after the entity is called on the client.
    /// When overwriting this function, please consider any inheritance you may have on older versions of this function.
    /// </summary>
    public override void ClientPostOwnershipInit()
    {
        if (!isClient)
        {
            Debug.LogWarning("Attempted to call ClientPostOwnershipInit on a non-client");
            return;
        }

        base.ClientPostOwnershipInit();

        // Add the team colored projector to indicate construction range
        if (oEntity.UIComponent)
        {
            // Ring radius is the entity radius plus the minimum building spacing; radius 2 and
            // spacing 3 give 5. The mask ~(1 << 26) keeps every layer except 26.
            oEntity.UIComponent.AddProjector(oEntity.Radius + WarpartySettings.fMinimumDistanceBetweenBuildings,
                oTexBuildEdge, oEntity.GetTeamColor(), false, ~(1 << 26), "ConstructionRange");
        }
    }

    /// <summary>
    /// Both arguments are ignored; only the owner's cap is refreshed.
    /// </summary>
    public void OnEntityDied(BaseEntity source, BaseEntity killSource)
    {
        if (GetOwner() != null)
        {
            GetOwner().oPopManager.RecalculatePopulationCap();
        }
    }


    /// <summary>
    /// Rubble appears only when health is at or below zero, so a building removed at positive
    /// health leaves none.
    /// </summary>
    void OnDestroy()
    {
        //only do if destroyed
        if (oEntity.HealthComponent.GetHealth() <= 0)
        {
            // Rubble for buildings the local player does not own is skipped when their position is
            // not visible to the local player.
            if (this.GetOwner() != WarpartyPlayer.Local && !Utility.IsPointVisibleForLocalPlayer(this.transform.position))
            {
                return;
            }

            // Multiplying in the prefab's own rotation keeps its authored orientation relative to
            // the building.
            GameObject rubble = GameObject.Instantiate(oRebuildableRubble, this.transform.position, this.transform.rotation * oRebuildableRubble.transform.rotation);

            // Includes inactive children, but skips particle renderers and the object named after
            // this building plus "_Outline".
            foreach (var renderer in rubble.GetComponentsInChildren<Renderer>(true).Where(e => e.GetType() != typeof(ParticleSystemRenderer) && e.gameObject.name != this.name + "_Outline"))
            {
                // Reading renderer.materials gives per-renderer instances, so recoloring affects
                // only this rubble.
                foreach (var material in renderer.materials)
                {
                    if (material.shader == WarpartySettings.oModelShader || material.shader == WarpartySettings.oModelFillShader || material.shader == WarpartySettings.oModelCutoutShader || material.shader == WarpartySettings.TopFacingMasterMaterial
                        || material.shader == WarpartySettings.EntityModelTransparent || material.shader == WarpartySettings.TopFacingMasterMaterialOpaque)
                    {
                        if (material.HasProperty("_TeamColor"))
                        {
                            Color teamcolor = oEntity.GetTeamColor();
                            // With cheats on and silhouettes off, the team color is made fully
                            // transparent.
                            if (Cheats.HasCheatsEnabled && !Cheats.SilhouettesEnabled)
                            {
                                teamcolor.a = 0;
                            }
                            material.SetColor("_TeamColor", teamcolor);
                        }
                        material.SetColor("_MainColor", WarpartySettings.cMainColor);
                    }
                }
            }

            // The rubble is destroyed after 10 seconds.
            GameObject.Destroy(rubble, 10);
        }
    }

    /// <summary>
    /// Lists every active MeshFilter first, then every SkinnedMeshRenderer, using shared meshes and
    /// materials. Scale, position and rotation are world-space values despite the field names.
    /// </summary>
    public List<ConstructionMeshCollector> GetMeshes()
    {
        List<ConstructionMeshCollector> collectors = new List<ConstructionMeshCollector>();

        foreach (var meshFilter in GetComponentsInChildren<MeshFilter>())
        {
            collectors.Add(new ConstructionMeshCollector()
            {
                oMesh = meshFilter.sharedMesh,
                fScale = meshFilter.transform.lossyScale,
                fLocalPosition = meshFilter.transform.position,
                flocalRotation = meshFilter.transform.rotation,
                aMaterials = meshFilter.transform.GetComponent<Renderer>().sharedMaterials,
            });
        }

        foreach (var skinnedMeshRenderer in GetComponentsInChildren<SkinnedMeshRenderer>())
        {
            collectors.Add(new ConstructionMeshCollector()
            {
                oMesh = skinnedMeshRenderer.sharedMesh,
                fScale = skinnedMeshRenderer.transform.lossyScale,
                fLocalPosition = skinnedMeshRenderer.transform.position,
                flocalRotation = skinnedMeshRenderer.transform.rotation,
                aMaterials = skinnedMeshRenderer.sharedMaterials,
            });
        }

        return collectors;
    }

    /// <summary>
    /// A null dictionary is replaced by a new one. Any existing EfficiencyStatList entry is
    /// overwritten with this building's base stats as an additive boost; the base method returns
    /// the dictionary unchanged.
    /// </summary>
    public override Dictionary<System.Type, GenericStatboost> SerializeStats(Dictionary<System.Type, GenericStatboost> ostatdictionary)
    {
        if (ostatdictionary == null)
        {
            ostatdictionary = new Dictionary<System.Type, GenericStatboost>();
        }

        ostatdictionary[typeof(EfficiencyStatList)] = new GenericStatboost<EfficiencyStatList>(EStatboostType.type_Additive, oBaseEfficiencyStats);
        return base.SerializeStats(ostatdictionary);
    }
}
