/*
 * Draws straight lines in Unity's immediate-mode GUI by stretching and rotating a shared 1×1
 * texture. Every overload fills in default colour or width and ends in the four-argument version,
 * so these calls belong inside OnGUI.
 */
using UnityEngine;

public class DrawingLine
{
    public static Texture2D lineTex;

    public static void DrawLine(Rect rect) { DrawLine(rect, GUI.contentColor, 1.0f); }
    public static void DrawLine(Rect rect, Color color) { DrawLine(rect, color, 1.0f); }
    public static void DrawLine(Rect rect, float width) { DrawLine(rect, GUI.contentColor, width); }
    /// <summary>
    /// The rectangle is read as a diagonal from its top-left corner (x, y) to the opposite corner
    /// (x + width, y + height).
    /// </summary>
    public static void DrawLine(Rect rect, Color color, float width) { DrawLine(new Vector2(rect.x, rect.y), new Vector2(rect.x + rect.width, rect.y + rect.height), color, width); }
    public static void DrawLine(Vector2 pointA, Vector2 pointB) { DrawLine(pointA, pointB, GUI.contentColor, 1.0f); }
    public static void DrawLine(Vector2 pointA, Vector2 pointB, Color color) { DrawLine(pointA, pointB, color, 1.0f); }
    public static void DrawLine(Vector2 pointA, Vector2 pointB, float width) { DrawLine(pointA, pointB, GUI.contentColor, width); }

    public static void DrawLine(Vector2 pointA, Vector2 pointB, Color color, float width)
    {
        // Save the current GUI color, since we're going to make changes to it.
        Color  matrix = GUI.color;

        GUI.color = color;
        // Generate a single pixel texture if it doesn't exist
        if (!lineTex)
        {
            lineTex = new Texture2D(1, 1);

        }
        // The GUI matrix is saved because RotateAroundPivot changes it for all later GUI drawing.
        Matrix4x4 guiMatrix = GUI.matrix;
        // For example, points (0,0) and (10,10) give an angle of 45° and a drawn length of about
        // 14.14, with the rectangle's height being the line width.
        float angle = Mathf.Atan2(pointB.y - pointA.y, pointB.x - pointA.x) * Mathf.Rad2Deg;
        GUIUtility.RotateAroundPivot(angle, pointA);
        GUI.DrawTexture(new Rect(pointA.x, pointA.y, (pointB - pointA).magnitude, width), lineTex);
        GUI.matrix = guiMatrix;

        // Restore the GUI color
        GUI.color = matrix;
    }
}
