/*
 * Shows a ghost copy of a building that follows the mouse over terrain while a placement spot is
 * chosen. SetConstructionReferences must run first, because it sets the building, the spacing
 * radius, the range projector and the ghost meshes. Init then tints the marker from
 * bHasValidPosition and turns on the ConstructionRange projectors of building entities. Update
 * moves and rotates the marker, rechecks spacing, the ability check and obstacles, and repaints
 * only when the result changes. OnDestroy switches those projectors off again.
 */
using System.Collections.Generic;
using UnityEngine;


[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class ConstructionMarker : MonoBehaviour
{
	public float fRotSpeed = 90.0f;
	private EntityBuildingComponent buildingToConstruct;
	protected EntityRebuildableComponent oConstructionYard;
	public WarpartyPlayer Owner;
	/// <summary>
	/// Set by SetMeshes when a source material's shader name contains iceywater. SetMaterial then
	/// keeps those slots transparent.
	/// </summary>
	bool hasIceyWaterShader = false;
	public ConstructionAbility_Building oAbility;
	public string localbuildID;
	public EntityConstructionAbilityCollectionComponent entityBuildCommandSource;
	[Range(0f, 3.0f)]
	public float fNavMeshSampleRange = 0.5f;
	/// <summary>
	/// Init uses this for the first tint. Update keeps it current and repaints only when it
	/// changes.
	/// </summary>
	[HideInInspector]
	public bool bHasValidPosition = false;
    protected List<Renderer> oMeshRenderers = new List<Renderer>();
    /// <summary>
    /// The spacing radius used by HasSpace and by the range circle. It is computed in
    /// SetConstructionReferences.
    /// </summary>
    protected float cachedRadius = 0.0f;
    /// <summary>
    /// When the building has a rebuildable component, the marker stands for that component's
    /// oBuildingToConstruct instead of the building itself.
    /// </summary>
    public void SetConstructionReferences(EntityBuildingComponent building)
    {
        if (building)
        {
            Owner = building.oEntity.GetOwner();
            oConstructionYard = building.oEntity.RebuildableComponent;

            if (oConstructionYard)
            {
                buildingToConstruct = oConstructionYard.oBuildingToConstruct;
            }
            else
            {
                buildingToConstruct = building;
            }

            // The radius is the larger of the target's and the yard's radius, plus the minimum
            // gap. For example, radii 3 and 4 with a gap of 1 give 5.
            cachedRadius = buildingToConstruct.oEntity.CalculateRadius();

            if (oConstructionYard)
            {
                cachedRadius = Mathf.Max(cachedRadius, oConstructionYard.oEntity.CalculateRadius());
            }

            cachedRadius += Data.LocalGameSettings.fMinimumDistanceBetweenBuildings;

            // Destroying the old projector means repeated calls leave only one range circle.
            if (projector != null)
            {
                GameObject.Destroy(projector.gameObject);
            }

			// The mask passed here excludes layer 26 from the projection.
			projector = Utility.AttachCircleRangeMarker(cachedRadius, gameObject, Data.LocalGameSettings.oConstructionMarkerBoundingCircleTex, Color.white, true, ~(1 << 26), new Vector3(0, 5f, 0), "ConstructionMarkerRangeIndicator");
            // The ghost meshes always come from the passed building's RegularVersionObject.
            SetMeshes(GetMeshes(building.oEntity.RegularVersionObject));
        }
    }

    protected Projector projector;

    /// <summary>
    /// Records the world position, rotation, lossy scale and shared mesh and materials of every
    /// MeshFilter and SkinnedMeshRenderer under the entity, so SetMeshes can rebuild static copies.
    /// Each MeshFilter needs a Renderer on the same object for sharedMaterials to be read.
    /// </summary>
    public List<ConstructionMeshCollector> GetMeshes(GameObject entity)
    {
        List<ConstructionMeshCollector> temp = new List<ConstructionMeshCollector>();
        foreach (MeshFilter filter in entity.GetComponentsInChildren<MeshFilter>())
        {
            temp.Add(new ConstructionMeshCollector()
            {
                oMesh = filter.sharedMesh,
                fScale = filter.transform.lossyScale,
                fLocalPosition = filter.transform.position,
                flocalRotation = filter.transform.rotation,
                aMaterials = filter.GetComponent<Renderer>().sharedMaterials
            });
        }

        foreach (SkinnedMeshRenderer skin in entity.GetComponentsInChildren<SkinnedMeshRenderer>())
        {
            temp.Add(new ConstructionMeshCollector()
            {
                oMesh = skin.sharedMesh,
                fScale = skin.transform.lossyScale,
                fLocalPosition = skin.transform.position,
                flocalRotation = skin.transform.rotation,
                aMaterials = skin.sharedMaterials
            });
        }

        return temp;
    }

    /// <summary>
    /// Needs the projector created by SetConstructionReferences.
    /// </summary>
    public void Init()
    {
        if (bHasValidPosition)
        {
            projector.material.SetColor("_Color", Data.LocalGameSettings.cValidConstructionlocationColor);
            SetMaterial(Data.LocalGameSettings.oConstructionMarkerValidMat);
        }
        else
        {
            projector.material.SetColor("_Color", Data.LocalGameSettings.cInvalidConstructionlocationColor);
            SetMaterial(Data.LocalGameSettings.oConstructionMarkerInvalidMat);
        }

        // Iterates backwards so that RemoveAt on destroyed entries does not skip the next element.
        // Pruning null entries here also shrinks the shared list.
        for (int i = LevelCollectionManager.Instance.aAllEntities.Count - 1; i >= 0; --i)
        {
            BaseEntity entity = LevelCollectionManager.Instance.aAllEntities[i];

            if (entity == null)
            {
                LevelCollectionManager.Instance.aAllEntities.RemoveAt(i);
            }
            else if (entity.BuildingComponent != null && entity.UIComponent != null)
            {
                entity.UIComponent.ToggleProjectors(true, "ConstructionRange");
            }
        }
    }

    void OnDestroy()
    {
        // Mirrors the loop in Init: it prunes destroyed entries and hides the same projectors
        // again.
        for (int i = LevelCollectionManager.Instance.aAllEntities.Count - 1; i >= 0; --i)
        {
            if (LevelCollectionManager.Instance.aAllEntities[i] == null)
            {
                LevelCollectionManager.Instance.aAllEntities.RemoveAt(i);
                continue;
            }

            BaseEntity entity = LevelCollectionManager.Instance.aAllEntities[i];

            if (entity.BuildingComponent != null && entity.UIComponent != null)
            {
                entity.UIComponent.ToggleProjectors(false, "ConstructionRange");
            }
        }
    }

    // Update is called once per frame
    void Update ()
	{
		Ray ray = GameCamera.MainCamera.ScreenPointToRay(Input.mousePosition);
		RaycastHit hit;
		// Only terrain hits within 500 units move the marker.
		if (Physics.Raycast(ray, out hit, 500.0f, Utility.RayCastOnlyTerrain))
		{
			transform.position = hit.point;

			if (InputController.Instance.GetButton("RotateConstructionMarkerRight", false))
			{
				// fRotSpeed is in degrees per second, so at the default of 90 a full turn takes
				// four seconds.
				transform.Rotate(transform.up, fRotSpeed * Time.deltaTime);
			}
			if (InputController.Instance.GetButton("RotateConstructionMarkerLeft", false))
			{
				transform.Rotate(transform.up, -fRotSpeed * Time.deltaTime);
			}

			// A position is valid only if the spacing check passes, the ability allows
			// construction, and the hit collider is not tagged BuildingObstacle.
			bool bValid = HasSpace(hit.point) && CanStartConstruction() && !hit.collider.CompareTag("BuildingObstacle");

		    // Comparing against the stored flag avoids rebuilding material arrays every frame.
		    if (bValid != bHasValidPosition)
		    {
		        bHasValidPosition = bValid;
		        if (bValid)
		        {
                    projector.material.SetColor("_Color", Data.LocalGameSettings.cValidConstructionlocationColor);
		            SetMaterial(Data.LocalGameSettings.oConstructionMarkerValidMat);
		        }
		        else
		        {
		            projector.material.SetColor("_Color", Data.LocalGameSettings.cInvalidConstructionlocationColor);
                    SetMaterial(Data.LocalGameSettings.oConstructionMarkerInvalidMat);
                }

            }

		}
		else
		{
            // Off terrain, only the meshes switch to the invalid material. bHasValidPosition and
            // the projector color keep their last values.
            SetMaterial(Data.LocalGameSettings.oConstructionMarkerInvalidMat);
        }
	}

	/// <summary>
	/// The reason returned through out is discarded. oAbility and entityBuildCommandSource must
	/// both be assigned.
	/// </summary>
	public bool CanStartConstruction()
	{
		bool bReason;
		return oAbility.CanStartConstruction(entityBuildCommandSource.GetOwner(), entityBuildCommandSource.oEntity, out bReason);
	}

    /// <summary>
    /// Returns false until a building has been set. Both checks measure cachedRadius around
    /// transform.position, which Update has just moved to the hit point.
    /// </summary>
    private bool HasSpace(Vector3 point)
    {
        if (buildingToConstruct == null)
        {
            return false;
        }

        return Utility.HasRoomBetweenBuildingLocationMarkers(transform.position, cachedRadius) && Utility.HasRoomBetweenEntities(transform.position, cachedRadius, true);
    }

    /// <summary>
    /// Each captured mesh becomes a child object. Its world position and rotation are set before
    /// parenting, so its placement is kept. The captured lossy scale is then applied as local
    /// scale.
    /// </summary>
    public void SetMeshes(List<ConstructionMeshCollector> meshes)
	{
		hasIceyWaterShader = false;
		foreach (ConstructionMeshCollector mesh in meshes)
		{
			if (mesh.oMesh != null)
			{
				GameObject obj = new GameObject("constructionsubmesh");
				obj.transform.position = mesh.fLocalPosition;
				obj.transform.rotation = mesh.flocalRotation;
				obj.transform.parent = transform;
				obj.transform.localScale = mesh.fScale;

				MeshFilter filter = obj.AddComponent<MeshFilter>();
				filter.mesh = mesh.oMesh;
				MeshRenderer renderer = obj.AddComponent<MeshRenderer>();

				// Makes one material per sub-mesh, so aMaterials needs at least subMeshCount
				// entries. Iceywater slots become a fully transparent copy of the valid material.
				// Textured slots copy the valid material and keep their main texture. Other slots
				// share the valid material asset itself.
				Material[] mats = new Material[mesh.oMesh.subMeshCount];
				for (int i = 0; i < mesh.oMesh.subMeshCount; i++)
				{
					if (mesh.aMaterials[i].shader.name.ToLower().Contains("iceywater"))
					{
						hasIceyWaterShader = true;
						mats[i] = new Material(Data.LocalGameSettings.oConstructionMarkerValidMat);
						mats[i].SetColor("_Color", new Color(0, 0, 0, 0));
					}
					else if (mesh.aMaterials[i].HasProperty("_MainTex"))
					{
						mats[i] = new Material(Data.LocalGameSettings.oConstructionMarkerValidMat);
						mats[i].SetTexture("_MainTex", mesh.aMaterials[i].GetTexture("_MainTex"));
					}
					else
					{
						mats[i] = Data.LocalGameSettings.oConstructionMarkerValidMat;
					}
				}

				renderer.materials = mats;
				oMeshRenderers.Add(renderer);
			}
		}
	}

	/// <summary>
	/// Returns early when there are no renderers or when the first renderer's first material
	/// already equals newmat.
	/// </summary>
	public void SetMaterial(Material newmat)
	{
		if (oMeshRenderers.Count <= 0)
		{
			return;
		}

		if (oMeshRenderers[0].material == newmat)
		{
			return;
		}
        // Rebuilds every slot with the same per-slot rules SetMeshes used, so textures are kept
        // across each color swap.
        foreach (Renderer rend in oMeshRenderers)
        {
            Material[] mats = new Material[rend.materials.Length];
            for (int i = 0; i < mats.Length; i++)
            {
                if (hasIceyWaterShader)
                {
                    // A color alpha below 0.1 marks one of the transparent iceywater slots, which
                    // stays transparent under the new material.
                    if (rend.materials[i].GetColor("_Color").a < 0.1f)
                    {
                        mats[i] = new Material(newmat);
                        mats[i].SetColor("_Color", new Color(0, 0, 0, 0));
                        continue;
                    }
                }
                
                if (rend.materials[i].HasProperty("_MainTex"))
                {
                    mats[i] = new Material(newmat);
                    mats[i].SetTexture("_MainTex", rend.materials[i].GetTexture("_MainTex"));
                    continue;
                }
                mats[i] = newmat;
            }

            rend.materials = mats;
        }
    }
}
