using UnityEngine;

namespace Cinemachine.Utility
{
    /// <summary>Rect extension methods</summary>
    public static class UnityRectExtensions
    {
        /// <summary>Rectangle inflation: delta.x per side, and delta.y per side</summary>
        public static Rect Inflated(this Rect r, Vector2 delta)
        {
            // Each side moves out by delta, so a 10x10 rect with delta (1,2) becomes 12x14. A
            // negative delta shrinks it.
            return new Rect(r.xMin - delta.x, r.yMin - delta.y, 
                r.width + delta.x*2, r.height + delta.y*2);
        }
    }
}
