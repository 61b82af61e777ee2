using UnityEngine;

/// <summary>
/// Helper class that has several important methods for rendering content directly to the camera.
/// </summary>
public static class SpriteFunctions
{
    /// <summary>
    /// Used to resize a sprite - given as a gameobject - to the size of the screen.
    /// </summary>
    /// <param name="theSprite">The game object sprite container that you want to resize.</param>
    /// <param name="theCamera">The camera you are using to render the content onto.</param>
    public static void ResizeSpriteToScreen(GameObject theSprite, Camera theCamera, float fitToScreenWidth, float fitToScreenHeight, bool respectSpriteAspectRatio = true)
    {
        // First we get the sprite as a sprite renderer.
        SpriteRenderer sr = theSprite.GetComponent<SpriteRenderer>();

        // A sprite without a SpriteRenderer is left unscaled.
        if (sr == null)
        {
            return;
        }

        // Next, we need to actually figure out the ratio by using Unity.
        theSprite.transform.localScale = new Vector3(1, 1, 1);

        //get sprite size in ppi units
        float width = sr.sprite.bounds.size.x;
        float height = sr.sprite.bounds.size.y;

        // Lets also get the ortho size in pixels.
        float worldScreenHeight = theCamera.orthographicSize * 2f;

        // Now we keep the height the same - but we can just adjust the width actually.
        float worldScreenWidth = worldScreenHeight / Screen.height * Screen.width;

        //if we need to keep the aspect ratio - then we need to grow to whichever one is not visible
        if (respectSpriteAspectRatio)
        {
            float backgroundAspect = height / width;
            // This replaces the screen width with the width matching the sprite's aspect at full
            // screen height. The scale then keeps the sprite's proportions rather than the
            // screen's.
            worldScreenWidth = worldScreenHeight / backgroundAspect;
        }

        //make sure we don't want to keep out sprite on the screen
        if (fitToScreenWidth != 0)
        {
            theSprite.transform.localScale = new Vector3(worldScreenWidth / width / fitToScreenWidth, theSprite.transform.localScale.y, theSprite.transform.localScale.z);
        }

        if (fitToScreenHeight != 0)
        {
            theSprite.transform.localScale = new Vector3(theSprite.transform.localScale.x, worldScreenHeight / height / fitToScreenHeight, theSprite.transform.localScale.z);
        }
    }
}
