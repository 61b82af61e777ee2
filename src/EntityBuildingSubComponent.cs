using UnityEngine;

/// <summary>
/// This class is the base class of all SubComponents, which are children of EntityBuildingComponents. They have no life of thier own and rely on the Building.
/// </summary>
[RequireComponent(typeof(EntityBuildingComponent))]
public class EntityBuildingSubComponent : BaseEntityComponent
{
    /// <summary>
    /// Cached on first access; the cache is filled again whenever it reads as null.
    /// </summary>
    private EntityBuildingComponent m_oBuildingComponent;

    public EntityBuildingComponent oBuildingComponent
    {
        get
        {
            if (m_oBuildingComponent == null)
            {
                // Resolved through the entity rather than GetComponent.
                m_oBuildingComponent = oEntity.BuildingComponent;
            }
            return m_oBuildingComponent;
        }
    }
}
