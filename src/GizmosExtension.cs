using UnityEngine;

public static class GizmosExtension
{
    // Draws a line from start to end with an arrowhead at the end.
    // arrowheadSize: Size multiplier for the head
    public static void DrawArrow(Color arrowColor, Vector3 start, Vector3 end, Vector3 up, Vector3 right, float arrowheadSize = 0.5f)
    {
        Color c = Gizmos.color;
        Gizmos.color = arrowColor;
        Gizmos.DrawLine(start, end);

        Vector3 vDirection = (end - start).normalized;
        // The four head lines point back along the shaft, each tilted by one of the up/right
        // diagonals; up and right are normalized, so only arrowheadSize scales the head.
        Gizmos.DrawLine(end, end + (-vDirection + up.normalized + right.normalized) * arrowheadSize);
        Gizmos.DrawLine(end, end + (-vDirection - up.normalized + right.normalized) * arrowheadSize);
        Gizmos.DrawLine(end, end + (-vDirection + up.normalized - right.normalized) * arrowheadSize);
        Gizmos.DrawLine(end, end + (-vDirection - up.normalized - right.normalized) * arrowheadSize);

        // Restores the caller's gizmo color so the arrow leaves no state behind.
        Gizmos.color = c;
    }

    // Draws the outline and both diagonals of a quad with the given height and width
    // around the given center, spanned by the given up and right axes.
    public static void DrawQuad(Color quadColor, Vector3 center, Vector3 up, Vector3 right, float fHeight, float fWidth)
    {
        Color c = Gizmos.color;
        Gizmos.color = quadColor;
        // Half extents, so the quad spans fWidth by fHeight centered on center; e.g. width 4 gives
        // corners at plus and minus 2 along right.
        Vector3 v = right * fWidth * 0.5f;
        Vector3 w = up * fHeight * 0.5f;
        Gizmos.DrawLine(center + w + v, center + w - v);
        Gizmos.DrawLine(center - w + v, center - w - v);
        Gizmos.DrawLine(center + w + v, center - w + v);
        Gizmos.DrawLine(center - w - v, center + w - v);
        // The last two lines are the diagonals.
        Gizmos.DrawLine(center + w + v, center - w - v);
        Gizmos.DrawLine(center - w + v, center + w - v);
        Gizmos.color = c;
    }
}
