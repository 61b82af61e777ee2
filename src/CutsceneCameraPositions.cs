/*
 * One camera waypoint: a transform, and the seconds to reach it.
 */
using System;
using UnityEngine;

[Serializable]
public class CutsceneCameraPositions
{
    [SerializeField]
    public float TimeUntilLocationReach;
    [SerializeField]
    public Transform Location;
}
