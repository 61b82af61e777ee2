/*
 * Turns a set of transforms toward per-transform target rotations at fRotationPerSecond degrees
 * per second, and DoAction changes those targets according to eRotationStyle. Start records each
 * transform's world rotation as both its start and its target, so nothing moves until the first
 * DoAction. Where a mode needs to know whether the group has finished or is toggled out, it checks
 * only the first listed transform.
 */
using UnityEngine.Networking;
using UnityEngine;
using System.Collections.Generic;

public class LerpRotationAction : LevelAction
{
    /// <summary>
    /// RepeatableLocked adds the offset only after the previous turn has finished;
    /// RepeatableAdditive stacks it on every call; Toggle flips between the start rotation and the
    /// start rotation plus the offset; OneShot aims at the start rotation plus the offset, so
    /// repeating it does not add up.
    /// </summary>
    public enum ERotationMode
    {
        ERM_RepeatableLocked,
        ERM_RepeatableAdditive,
        ERM_Toggle,
        ERM_OneShot
    }

    [Header("RotationAction settings")]
    public List<Transform> oTargetsToRotate = new List<Transform>();
    public Vector3 oEulerRotation;
    public float fRotationPerSecond = 45;
    public float fTimeToCompleteRotation;
    public ERotationMode eRotationStyle;

    /// <summary>
    /// Both dictionaries are keyed by the transforms present in oTargetsToRotate when Start ran.
    /// Update indexes them for every listed transform, so a transform added later throws
    /// KeyNotFoundException.
    /// </summary>
    public Dictionary<Transform, Quaternion> aTargetRotations = new Dictionary<Transform, Quaternion>();
    public Dictionary<Transform, Quaternion> aStartRotations = new Dictionary<Transform, Quaternion>();


    protected override void Start()
    {
        //save start point and set new target point
        foreach (Transform oTransform in oTargetsToRotate)
        {
            aTargetRotations[oTransform] = oTransform.rotation;
            aStartRotations[oTransform] = oTransform.rotation;
        }
    }

    protected override void Update()
    {
        base.Update();

        // This is the maximum angle per frame: 45 degrees per second at a 0.02-second frame allows
        // 0.9 degrees.
        float fRotPerSecond = fRotationPerSecond * Time.deltaTime;
        foreach (Transform oTargetTransform in oTargetsToRotate)
        {
            oTargetTransform.rotation = Quaternion.RotateTowards(oTargetTransform.rotation, aTargetRotations[oTargetTransform], fRotPerSecond);
        }
    }

    public override void DoAction(ITrigger trigger, bool instantSequence)
    {
        base.DoAction(trigger, instantSequence);

        if (oTargetsToRotate.Count <= 0)
        {
            return;
        }

        switch (eRotationStyle)
        {
            case ERotationMode.ERM_RepeatableLocked:
                // RotateTowards lands exactly on the target once it is within one step, so exact
                // equality means the first transform has finished turning. While it is still
                // moving, the call is ignored.
                if (aTargetRotations[oTargetsToRotate[0]] != oTargetsToRotate[0].rotation)
                {
                    break;
                }
                foreach (Transform target in oTargetsToRotate)
                {
                    // Right-multiplying applies the offset in the frame of the previous target. An
                    // offset of (0,90,0) applied twice gives 180 degrees about that local up axis.
                    aTargetRotations[target] = aTargetRotations[target] * Quaternion.Euler(oEulerRotation);
                }
                break;
            case ERotationMode.ERM_RepeatableAdditive:
                foreach (Transform target in oTargetsToRotate)
                {
                    aTargetRotations[target] = aTargetRotations[target] * Quaternion.Euler(oEulerRotation);
                }
                break;
            case ERotationMode.ERM_Toggle:
                // If the target is away from the start, the group is sent back; otherwise it is
                // sent out to start plus offset.
                if (aTargetRotations[oTargetsToRotate[0]] != aStartRotations[oTargetsToRotate[0]])
                {
                    foreach (Transform target in oTargetsToRotate)
                    {
                        aTargetRotations[target] = aStartRotations[target];
                    }
                }
                else
                {
                    foreach (Transform target in oTargetsToRotate)
                    {
                        aTargetRotations[target] = aStartRotations[target] * Quaternion.Euler(oEulerRotation);
                    }
                }
                break;
            case ERotationMode.ERM_OneShot:
                foreach (Transform target in oTargetsToRotate)
                {
                    // The offset is always built from the start rotation, so repeated one-shot
                    // calls keep the same target.
                    aTargetRotations[target] = aStartRotations[target] * Quaternion.Euler(oEulerRotation);
                }
                break;
        };
    }
}
