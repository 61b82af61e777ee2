/*
 * Once armed through IsActive, checks the unit's animator every frame. The first time it reports
 * death, spawns AmountOfUnitsToSpawn copies of UnitToSpawnOnDeath in a ring around the unit for
 * the stored owner. Spawning happens only on the server; other peers just mark it as done.
 */
using Photon.Pun;
using UnityEngine;

public class SpawnZombiesOnDeath : WarpartyNetworkBehaviour
{
    public int AmountOfUnitsToSpawn = 3;
    public BaseEntity UnitToSpawnOnDeath;
    EntityAnimatorEventHandler Animator;
    bool _hasSpawnedUnit = false;

    public bool IsActive = false;
    
    
    WarpartyPlayer _owner;


    public void SetOwner(WarpartyPlayer owner)
    {
        _owner = owner;
    }
    protected override void Start()
    {
        base.Start();
        Animator = GetComponent<EntityAnimatorEventHandler>();
    }

    void Update()
    {
        if (!IsActive || _hasSpawnedUnit)
            return;
        if (Animator.IsDead)
        {
            SpawnZombies();
            _hasSpawnedUnit = true;
        }
    }

    public void SpawnZombies()
    {
        if (UnitToSpawnOnDeath == null || AmountOfUnitsToSpawn < 1 || !isServer)
            return;

        float Angle;
        // 360 / AmountOfUnitsToSpawn is integer division. For example, 3 units give a step of 120
        // and an angle drawn from 30 to 119, placing units at 0, Angle and 2×Angle degrees on a
        // 2-unit circle.
        if (360 / AmountOfUnitsToSpawn > 30)
            Angle = Random.Range(30, 360/ AmountOfUnitsToSpawn);
        else
            Angle = Random.Range(0, 360 / AmountOfUnitsToSpawn);
        
        for (int i = 0; i < AmountOfUnitsToSpawn; i++)
        {
            Vector3 Pos = transform.position;
            int Dist = 2;
            Pos.x += Dist * Mathf.Sin(Angle * i * Mathf.Deg2Rad);
            Pos.z += Dist * Mathf.Cos(Angle * i * Mathf.Deg2Rad);
            BaseEntity NewEntity =
                Utility.CreateEntity<BaseEntity>(Pos, UnitToSpawnOnDeath.transform.rotation, UnitToSpawnOnDeath, _owner, null, false);
            if (NewEntity)
            {
                NewEntity.WarpartyBehaviour.HandleClickCommand(Pos, null, true, false);
            }
        }
    }
}
