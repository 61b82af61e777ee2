/*
 * Spawns a ring of entities for the power's owner around the activation point on the server, then
 * deactivates the power. Spawn points are spaced evenly by angle at half the power range and
 * passed through the navmesh helper. Each entity gets a random yaw, and any entity with warparty
 * behaviour is ordered to its own spawn point. The owner's necromancy component, if present, is
 * then given the spawn count.
 */
using UnityEngine;

public class AncestorsPower : Power
{
    public GameObject SpawnFX;
    [SerializeField]
    public int AmountToSpawn = 3;
    public BaseEntity EntityToSpawn;

    protected override void ActivateOnServer(Vector3 position)
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call ActivateOnServer on a non-master client");
            return;
        }

        if (EntityToSpawn != null)
        {
            // With the default of 3, Offset is 120, so entities go at 0, 120 and 240 degrees; sin
            // drives x and cos drives z, so angle 0 lies along +z from the activation point.
            float Offset = 360f / AmountToSpawn;
            for (int i = 0; i < AmountToSpawn; i++)
            {
                Vector3 vPos = position;
                vPos.x += (PowerRange * 0.5f) * Mathf.Sin((Offset * i) * Mathf.Deg2Rad);
                vPos.z += (PowerRange * 0.5f) * Mathf.Cos((Offset * i) * Mathf.Deg2Rad);
                Vector3 ChoosePoint;
                Utility.IsPointOnNavmesh(vPos, 0, out ChoosePoint);

                Quaternion vRot = Quaternion.Euler(Vector3.up * Random.Range(0, 360));

                BaseEntity SpawnedEntity = Utility.CreateEntity<BaseEntity>(ChoosePoint, vRot, EntityToSpawn, _owner, null, false);
                if (SpawnedEntity && SpawnedEntity.HasWarpartyBehaviour)
                {
                    SpawnedEntity.WarpartyBehaviour.HandleClickCommand(ChoosePoint, null);
                }
            }

            if (_owner && _owner.Necromancy)
            {
                _owner.Necromancy.AddAncestorZombies(AmountToSpawn);
            }
        }
        CmdDeactivate();
    }
}
