/*
 * A serializable set of four separate float extents, one each for left, right, up and down, that
 * Unity can store and show in the inspector. It can be built from four values or copied from
 * another instance.
 */
using UnityEngine;
using System;


[System.Serializable]
public class AdvancedFixedRange
{
	[SerializeField]
    public float left;

	[SerializeField]
    public float right;

	[SerializeField]
    public float up;

	[SerializeField]
    public float down;

    /// <summary>
    /// Copies the four fields one by one, so later changes to the source do not affect the copy. A
    /// null source throws.
    /// </summary>
    public AdvancedFixedRange(AdvancedFixedRange range)
    {
        this.left = range.left;
        this.right = range.right;
        this.up = range.up;
        this.down = range.down;
    }

    public AdvancedFixedRange(float l, float r, float u, float d)
    {
        this.left = l;
        this.right = r;
        this.up = u;
        this.down = d;
    }

    public override string ToString()
    {
        return string.Format("(Left: {0}, right: {1}, up: {2}, down: {3})", left, right, up, down);
    }
}
