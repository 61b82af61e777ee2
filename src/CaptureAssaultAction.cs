/*
 * Gathers every shrine capture point at Start. On AttackEnemyBase, it orders each unit owned by
 * _owner to move to the shrine nearest that unit.
 */
using System.Collections.Generic;
using UnityEngine;

public class CaptureAssaultAction : WaveAssaultAction
{
    private List<ShrineCaptureLogic> _shrines = new List<ShrineCaptureLogic>();

    private void Start()
    {
        _shrines.AddRange(FindObjectsOfType<ShrineCaptureLogic>());
    }

    public void AttackEnemyBase()
    {
        foreach(Entity_Unit unit in LevelCollectionManager.Instance.aAllEntityUnits)
        {
            if(unit.GetOwner() != _owner)
            {
                continue;
            }

            // With no shrines found, this returns Vector3.zero, and units are sent to the world
            // origin.
            Vector3 pos = FindNearestPointToAttack(unit.transform.position);

            unit.WarpartyBehaviour.HandleClickCommand(pos, null);
        }
    }

    public Vector3 FindNearestPointToAttack(Vector3 pos)
    {
        Vector3 targetPos = Vector3.zero;
        // A distance of 0 marks that no shrine has been chosen yet. A shrine at exactly distance 0
        // therefore leaves the mark unset, and the next shrine replaces it.
        float dist = 0;

        foreach(ShrineCaptureLogic cap in _shrines)
        {
            float currDist = Vector3.Distance(cap.transform.position, pos);

            if(dist == 0)
            {
                targetPos = cap.transform.position;
                dist = currDist;
            }
            else if(currDist < dist)
            {
                targetPos = cap.transform.position;
                dist = currDist;
            }
        }
        return targetPos;
    }
}
