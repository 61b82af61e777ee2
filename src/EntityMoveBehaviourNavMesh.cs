/*
 * Adds no members, so every movement call reaches the base class's empty hooks.
 */
using UnityEngine;

public class EntityMoveBehaviourNavMesh : EntityMoveBehaviour
{
}
