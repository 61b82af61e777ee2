using UnityEngine;

/// <summary>
/// Size and placement helpers for UI rects. Positions are in the parent's local space, measured
/// from the rect's corner whatever its pivot is.
/// </summary>
public static class RectTransformExtensions
{
	#region Scale and size
	/// <summary>
	/// Resets the scale to 1, e.g. after parenting an instantiated row under a scaled canvas.
	/// </summary>
	public static void SetDefaultScale(this RectTransform trans)
	{
		trans.localScale = Vector3.one;
	}

	public static Vector2 GetSize(this RectTransform trans)
	{
		return trans.rect.size;
	}

	public static float GetWidth(this RectTransform trans)
	{
		return trans.rect.width;
	}

	public static float GetHeight(this RectTransform trans)
	{
		return trans.rect.height;
	}

	public static void SetSize(this RectTransform trans, Vector2 newSize)
	{
		trans.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, newSize.x);
		trans.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newSize.y);
	}

	public static void SetWidth(this RectTransform trans, float newWidth)
	{
		trans.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, newWidth);
	}

	public static void SetHeight(this RectTransform trans, float newHeight)
	{
		trans.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newHeight);
	}
	#endregion

	#region Position
	/// <summary>
	/// Places the rect so that its top-left corner is at newPos; e.g. a 100x30 rect with a centred
	/// pivot placed at (2, -10) gets its pivot at (52, -25).
	/// </summary>
	public static void SetLeftTopPosition(this RectTransform trans, Vector2 newPos)
	{
		trans.localPosition = new Vector3(newPos.x + trans.pivot.x * trans.rect.width, newPos.y - (1f - trans.pivot.y) * trans.rect.height, trans.localPosition.z);
	}

	public static void SetLeftBottomPosition(this RectTransform trans, Vector2 newPos)
	{
		trans.localPosition = new Vector3(newPos.x + trans.pivot.x * trans.rect.width, newPos.y + trans.pivot.y * trans.rect.height, trans.localPosition.z);
	}
	#endregion
}
