/*
 * Static helpers that lay squad slots out in rings around a centre point and pair units with those
 * slots. GenerateSquadOffSets builds the table of offsets. GenerateFormationPairs writes units
 * into the slots in order and turns each offset into a world position around a source point.
 * FindClosestFormationPoint and DistanceToFormationPoint measure a unit against those slots.
 */
using System.Collections.Generic;
using UnityEngine;

public static class FormationSupport
{
    /// <summary>
    /// Slot 0 is the centre. Ring n holds n * icircleDensity slots at radius n * fCircleSpacing,
    /// turned from the camera's flat forward vector. With the defaults, slots 1-6 form ring 1 at
    /// 1.5 units and slots 7-18 form ring 2 at 3 units. At least one member is required, because
    /// index 0 is written unconditionally.
    /// </summary>
    public static FormationPosition[] GenerateSquadOffSets(int iNumberOfSquadMembers, int icircleDensity = 6, float fCircleSpacing = 1.5f)
    {
        FormationPosition[] formation = new FormationPosition[iNumberOfSquadMembers];
        formation[0].vOffset = Vector3.zero;
        formation[0].iIndex = 0;
        int currentCircle = 1;
        int circleDensity = icircleDensity;
        for (int i = 1; i < iNumberOfSquadMembers; i++)
        {
            // This is integer division, so a step that does not divide 360 is truncated. With
            // density 7, for example, the step is 51 degrees and ring 1 ends at 357 instead of
            // 360.
            int angle = 360 / (currentCircle * icircleDensity);
            // Slots count down within a ring, so the first slot of each ring sits at a full 360
            // degrees, which is the forward direction itself.
            Vector3 offset = Quaternion.Euler(0f, angle * circleDensity, 0f) * GameCamera.Instance.vFlatFrontFacingVector * fCircleSpacing * currentCircle;
            formation[i].vOffset = offset;
            formation[i].iIndex = i;
            circleDensity--;
            if (circleDensity <= 0)
            {
                currentCircle++;
                circleDensity = currentCircle * icircleDensity;
            }
        }
        return formation;
    }

    public static List<FormationPair> GenerateFormationPairs(Vector3 sourcePosition, List<BaseEntity> entitiesToAssignFormation, FormationPosition[] positions)
    {
        // Units are written into the caller's positions array in list order, and the list must not
        // be longer than that array. Slots past the end of the list keep whatever unit they
        // already held, and a pair is still produced for every slot.
        for (int i = 0; i < entitiesToAssignFormation.Count; i++)
        {
            positions[i].oAssignedUnit = entitiesToAssignFormation[i];
        }
        List<FormationPair> formationPairs = new List<FormationPair>();
        FormationPosition[] array = positions;
        for (int j = 0; j < array.Length; j++)
        {
            FormationPosition pos = array[j];
            formationPairs.Add(new FormationPair
            {
                entity = pos.oAssignedUnit,
                position = sourcePosition + pos.vOffset
            });
        }
        return formationPairs;
    }

    public static List<FormationPair> GenerateFormationPairs(Vector3 sourcePosition, GameObject[] gameObjectsToAssignFormation, FormationPosition[] positions)
    {
        for (int i = 0; i < gameObjectsToAssignFormation.Length; i++)
        {
            // A null entry leaves that slot's earlier assignment untouched.
            if (gameObjectsToAssignFormation[i] != null)
            {
                positions[i].oAssignedUnit = gameObjectsToAssignFormation[i].GetComponent<BaseEntity>();
            }
            else
            {
                Debug.LogWarning("FormationTracker - gameObjectsToAssignFormation == null => make sure we never enter null objects in gameObjectsToAssignFormation.");
            }
        }
        List<FormationPair> formationPairs = new List<FormationPair>();
        FormationPosition[] array = positions;
        for (int j = 0; j < array.Length; j++)
        {
            FormationPosition pos = array[j];
            Vector3 formationPointPosition = sourcePosition + pos.vOffset;
            formationPairs.Add(new FormationPair
            {
                entity = pos.oAssignedUnit,
                position = formationPointPosition
            });
        }
        return formationPairs;
    }

    public static int FindClosestFormationPoint(BaseEntity unit, Vector3 sourcePosition, bool bCanBeOccupied, out float distance, ref FormationPosition[] positions)
    {
        float closestDistance = float.MaxValue;
        int iPoint = -1;
        for (int i = 0; i < positions.Length; i++)
        {
            Vector3 vFormationPointPos = sourcePosition + positions[i].vOffset;
            // A slot is skipped when it is occupied and occupied slots are not allowed, or when
            // the unit is not within the best distance found so far. That distance starts at
            // float.MaxValue.
            if (!(positions[i].oAssignedUnit == null) && !bCanBeOccupied || !unit.IsWithinDistanceOfPoint(vFormationPointPos, closestDistance))
            {
                continue;
            }
            iPoint = i;
            closestDistance = Vector3.Distance(unit.transform.position, vFormationPointPos);
        }
        // A result of -1 with distance float.MaxValue means that no slot qualified, for example
        // when every slot is occupied and bCanBeOccupied is false.
        distance = closestDistance;
        return iPoint;
    }

    public static float DistanceToFormationPoint(BaseEntity unit, Vector3 sourcePosition, FormationPosition pos)
    {
        Vector3 p = sourcePosition + pos.vOffset;
        return Vector3.Distance(unit.transform.position, p);
    }
}
