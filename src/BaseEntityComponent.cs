using System.Collections.Generic;
using System.Linq;
using System.Text;

using UnityEngine;

/// <summary>
/// This class is the base of an entity. Each unit is made up of different "components", who all use this class as the base.
/// </summary>
[RequireComponent(typeof(BaseEntity))]
public class BaseEntityComponent : WarpartyNetworkBehaviour
{
    /// <summary>
    /// Set by Initialize, so the oEntity getter looks up BaseEntity only once.
    /// </summary>
    protected bool _initialized = false;

    private BaseEntity m_oEntity;

    public BaseEntity oEntity
    {
        get
        {
            if (!_initialized)
            {
                // Lazy lookup lets oEntity be used before Awake or Start has run on this
                // component.
                Initialize();
            }
            return m_oEntity;
        }
    }

    protected virtual void Initialize()
    {
        m_oEntity = GetComponent<BaseEntity>();
        _initialized = true;
    }

    /// <summary>
    /// Update this entity's components.  Called once per-frame.
    /// </summary>
    void Update()
    {
        //Can't do anything if we don't have the entity
        if (oEntity.bMarkedForCleanup || !WarpartyNetworkBehaviour.s_levelHasLoaded)
            return;

        //Run the server side updates if we're the master client
        if (isServer)
        {
            // Server updates wait until the entity has finished server-side ownership init.
            if (oEntity.bHasFullyInitializedServer)
                ServerSideUpdate();
        }

        // On a host both isServer and isClient may hold, so both update paths can run in one
        // frame.
        if (isClient)
        {
            if (oEntity.bHasFullyInitializedClient)
                ClientSideUpdate();
        }

        // Shared update runs once per frame if either side has finished init, never twice.
        if (oEntity.bHasFullyInitializedClient || oEntity.bHasFullyInitializedServer)
            SharedUpdate();
        
    }

	/// <summary>
	/// Hook for subclasses to register stats; the base adds nothing.
	/// </summary>
	public virtual void AddStats()
	{

	}


    /// <summary>
    /// Base function for the server side updates of various components
    /// </summary>
    protected virtual void ServerSideUpdate()
    {

    }


    /// <summary>
    /// Base function for the client side updates of various components
    /// </summary>
    protected virtual void ClientSideUpdate()
    {

    }

    /// <summary>
    /// Base function for the shared updates of various components
    /// </summary>
    protected virtual void SharedUpdate()
    {

    }

    /// <summary>
    /// Base function for the server side FixedUpdate of various components
    /// </summary>
    protected virtual void ServerSideFixedUpdate()
    {

    }


    /// <summary>
    /// Base function for the client side FixedUpdate of various components
    /// </summary>
    protected virtual void ClientSideFixedUpdate()
    {

    }

    /// <summary>
    /// Base function for the shared FixedUpdate of various components
    /// </summary>
    protected virtual void SharedFixedUpdate()
    {

    }



    /// <summary>
    /// Immediately called after the entity has received an owner and is ready for components to overwrite base values if they desire to.
    /// When overwriting this function, please consider any inheritance you may have on older versions of this function.
    /// </summary>
    public virtual void SharedPostOwnershipInit()
    {

    }



    /// <summary>
    /// Immediately called after the entity is called on the server.
    /// When overwriting this function, please consider any inheritance you may have on older versions of this function.
    /// </summary>
    public virtual void ServerPostOwnershipInit()
    {

    }


    /// <summary>
    /// Immediately called after the entity is called on the client.
    /// When overwriting this function, please consider any inheritance you may have on older versions of this function.
    /// </summary>
    public virtual void ClientPostOwnershipInit()
    {

    }

    /// <summary>
    /// This function is called when a user joins (if Game settings, etc.  Called on server
    /// </summary>
    public virtual void RefreshClient(WarpartyPlayer targetConnection)
    {

    }


    //======================================================================
    //
    //
    //
    //  All functions below are just helper functions that get/set the oEntity
    //  variable.  This makes the code easier to read since we can read
    //  oEntity.foxy() instead of oBaseEntity.GetComponent<BaseEntity>().foxy().
    //
    //
    //
    //======================================================================


    /// <summary>
    /// Calculates the distance from these two entities
    /// </summary>
    /// <param name="target">The entity we're comparing if we're in range of</param>
    /// <returns>Distance from the two entities</returns>
    /// 
    public float DistanceToEntity(BaseEntity target)
    {
        // Each helper below forwards to the BaseEntity, so behaviour lives in one place.
        return oEntity.DistanceToEntity(target);
    }



    /// <summary>
    /// Calculates the distance from these two entities
    /// </summary>
    /// <param name="target">The entity we're comparing if we're in range of</param>
    /// <returns>Distance from the two entities</returns>
    /// 
    public float DistanceToEntity(BaseEntityComponent target)
    {
        // Unwraps the component to its entity; target must not be null.
        return oEntity.DistanceToEntity(target.oEntity);
    }



    /// <summary>
    /// Calculates the distance from this Entities position to the specified point.
    /// </summary>
    /// <param name="target">The point we're comparing if we're in range of</param>
    /// <returns>Distance from th point to this Entity</returns>
    /// 
    public float DistanceToPoint(Vector3 target)
    {
        return oEntity.DistanceToPoint(target);
    }




    /// <summary>
    /// Checks if this Entity is within the distance specified of the point specified.
    /// </summary>
    /// <param name="target">The point we're comparing if we're in range of</param>
    /// <param name="distance">The range the distance must be within</param>
    /// <returns>Whether the two are within the specified distance from eachother</returns>
    /// 
    public bool IsWithinDistanceOfPoint(Vector3 target, float distance)
    {
        return oEntity.IsWithinDistanceOfPoint(target, distance);
    }



    /// <summary>
    /// Checks if these two entities are within the distance specified of eachother.
    /// </summary>
    /// <param name="target">The entity we're comparing if we're in range of</param>
    /// <param name="distance">The range the distance must be within</param>
    /// <returns>True if within the distance</returns>
    /// 
    public bool IsWithinDistanceOfEntity(BaseEntity target, float distance)
    {
        return oEntity.IsWithinDistanceOfEntity(target, distance);
    }



    /// <summary>
    /// Checks if these two entities are within the distance specified of eachother.
    /// </summary>
    /// <param name="target">The entity we're comparing if we're in range of</param>
    /// <param name="distance">The range the distance must be within</param>
    /// <returns>True if within the distance</returns>
    /// 
    public bool IsWithinDistanceOfEntity(BaseEntityComponent target, float distance)
    {
        // Unwraps the component to its entity; target must not be null.
        return oEntity.IsWithinDistanceOfEntity(target.oEntity, distance);
    }



    /// <summary>
    /// Calculates this Entities Collider's radius for collision
    /// </summary>
    public float Radius
    {
        get
        {
            return oEntity.Radius;
        }
    }



    /// <summary>
    /// Returns whoever owns this Entity. If the Entity has no owner, this function will return null;
    /// </summary>
    /// <returns>The owner of this Entity</returns>
    /// 
    public WarpartyPlayer GetOwner()
    {
        return oEntity.GetOwner();
    }



    /// <summary>
    /// Cleans up this entity through the local client
    /// </summary>
    public void CleanupEntity(BaseEntity entity = null)
    {
        // Passes true as the second argument to mark the cleanup as coming from this component.
        oEntity.CleanupEntity(entity, true);
    }



    /// <summary>
    /// Check to see if this Entity is allied with another Entity
    /// </summary>
    /// <param name="ent">The entity we're checking if we're allied with</param>
    /// <returns>True if ally, false if enemy</returns>
    /// 
    public bool IsAllied(BaseEntity ent)
    {
        return oEntity.IsAllied(ent);
    }



    //======================================================================
    //
    //
    //
    //  All functions below are to help gather stats about how entities function.
    //
    //
    //
    //======================================================================


    /// <summary>
    /// Serialize the stats of this component into the CSV file.
    /// </summary>
    public virtual Dictionary<System.Type, GenericStatboost> SerializeStats(Dictionary<System.Type, GenericStatboost> ostatdictionary)
    {
        // Base adds nothing and hands the dictionary back so overrides can chain through base.
        return ostatdictionary;
    }

    /// <summary>
    /// Serialize the stats of this component into the CSV file.
    /// </summary>
    public virtual void SerializeStats(int indent, StringBuilder csv, int colums)
    {
        
    }

    /// <summary>
    /// Serialize the Settings of this component into the JSON file.
    /// </summary>
    public virtual Dictionary<string, EntitySettingsDataObject> SerializeSettings(Dictionary<string, EntitySettingsDataObject> oPrevSettings)
    {
        // Base adds nothing and returns the incoming settings map for chaining.
        return oPrevSettings;
    }


    /// <summary>
    /// Serialize this component into the CSV file.
    /// </summary>
    public virtual void SerializeComponent(int indent, StringBuilder csv, int colums)
    {

    }

    /// <summary>
    /// Deserialize the stats of this component back into data
    /// </summary>
    public virtual void DeserializeStats()
    {

    }


    /// <summary>
    /// Deserialize the stats of this component back into data
    /// </summary>
    public virtual void DeserializeSettings()
    {

    }
}
