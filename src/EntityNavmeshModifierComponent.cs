using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// This class is used to set and remove navmesh blockers around our entity.
/// </summary>
public class EntityNavmeshModifierComponent : BaseEntityComponent
{
    public int area = 0;

    public int iNavmeshModifierComplexity = 8;

    protected List<GameObject> navmeshMods = new List<GameObject>();

    public float fHeight = 5f;

    public override void ClientPostOwnershipInit()
    {
        base.ClientPostOwnershipInit();

        // Modifier volumes that already exist are kept and tracked instead of generated.
        if (!GetComponent<NavMeshModifierVolume>())
        {
            GenerateNavMeshModifiers();
        }
		else
		{
			foreach(NavMeshModifierVolume volume in GetComponents<NavMeshModifierVolume>())
			{
				navmeshMods.Add(volume.gameObject);
			}
		}
		
        // grab character controller or capsule in order to match obstacle sizes as that's what we want to update when using navmesh obstacle carve as well

        if (!GetComponent<NavMeshObstacle>())
        {
            NavMeshObstacle obstacle = gameObject.AddComponent<NavMeshObstacle>();
            obstacle.shape = NavMeshObstacleShape.Capsule;
            CapsuleCollider oCapsule = GetComponent<CapsuleCollider>();
            CharacterController cc = GetComponent<CharacterController>();
            if (cc)
            {
                // The obstacle is made smaller than the collider by the border indent, so the
                // carve stays inside the body.
                obstacle.radius = cc.radius - WarpartySettings.fNavmeshObstacleBorderIndent;
                obstacle.height = cc.height;
                obstacle.center = cc.center;
            }
            else if (oCapsule)
            {
                obstacle.radius = oCapsule.radius - WarpartySettings.fNavmeshObstacleBorderIndent;
                obstacle.height = oCapsule.height;
                obstacle.center = oCapsule.center;
            }
        }

        oEntity.EventOnDespawn.AddListener(OnDespawn);
    }

    protected void GenerateNavMeshModifiers()
    {
        float angle;
        Vector3 size;

        // Volumes rotated by 180/n degrees together make a 2n sided polygon; the default of 8
        // gives 16 sides, 22.5 degrees apart.
        angle = 180f / (float)iNavmeshModifierComplexity; // Complexity of the generated modifiers, to better hit the shape of the object

        // Each box spans a chord of width 2r·sin(a/2) and a depth of 2r·cos(a/2) around the radius
        // r.
        size = new Vector3(Mathf.Sin((angle * Mathf.Deg2Rad) / 2) * Radius * 2.0f, fHeight, Mathf.Cos((angle * Mathf.Deg2Rad) / 2) * Radius * 2.0f);

        for (int i = 0; i < iNavmeshModifierComplexity; i++)
        {
            //Creates our gameobject, to cut away a part of the mesh, each object takes a aprt of the entity collider's size.
            // combining a rotation along the y axis, along with the shrinked area size, will allow us to build an octagon/other complex polygon for encapsulating the entity

            NavMeshModifierVolume navMeshMod = new GameObject(name + "_navmeshModifier").AddComponent<NavMeshModifierVolume>();
            // Placing the volume in world space before parenting keeps it at the entity centre
            // offset.
            navMeshMod.transform.position = transform.position + oEntity.GetCenterOffset();
            navMeshMod.transform.SetParent(transform);
            navMeshMod.transform.localRotation = Quaternion.Euler(0, (180f / (float)iNavmeshModifierComplexity) * i, 0);
            navMeshMod.size = size;
            navMeshMod.area = area;
            navMeshMod.center = Vector3.zero;

            navmeshMods.Add(navMeshMod.gameObject);
        }
    }

    protected void OnDespawn()
    {
        // Only tracked modifiers are destroyed on despawn, including volumes that were set up on
        // the prefab.
        while (navmeshMods.Count > 0)
        {
            if (navmeshMods[0] == gameObject)
            {
                foreach (NavMeshModifierVolume volume in GetComponents<NavMeshModifierVolume>())
                {
                    Destroy(volume);
                }
            }
            else
            {
                Destroy(navmeshMods[0]);
            }
            navmeshMods.RemoveAt(0);
        }
    }
}
