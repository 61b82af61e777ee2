using UnityEngine;

/// <summary>
/// One slot of a formation: its offset from the formation's centre, its number, and the unit
/// placed in it (null while free).
/// </summary>
public struct FormationPosition
{
	public Vector3 vOffset;
	public int iIndex;
	public BaseEntity oAssignedUnit;
}

/// <summary>
/// A unit and the world position it takes in a formation.
/// </summary>
public struct FormationPair
{
	public BaseEntity entity;
	public Vector3 position;
}
