/*
 * Formats a Vector2 as "(x,y)", using each float's default string form.
 */
using UnityEngine;

public static class Vector2Extensions
{
    public static string ToDetailedString( this Vector2 v2 )
    {
        return "(" + v2.x + "," + v2.y + ")";
    }
}
