using System;
using UnityEngine;

/// <summary>
/// A mouse cursor: its texture and the click point as a fraction of the texture size, so (0, 0)
/// is the top-left pixel and (0.5, 0.5) the middle. Master.SetCursor applies it.
/// </summary>
[Serializable]
public class CursorSettings
{
	public Texture2D texCursor;

	public Vector2 vHotspot = Vector2.zero;
}
