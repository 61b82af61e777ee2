/*
 * Hides this object and all its children by disabling every renderer found among them once at
 * start.
 */
using UnityEngine;

public class VisibilityTest : MonoBehaviour {

    public Renderer[] aRenderers; 

    void Start()
    {
        aRenderers = this.GetComponentsInChildren<Renderer>();

        if (aRenderers.Length > 0)
        {
            foreach (Renderer render in aRenderers)
            {
                render.enabled = false;
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
    }
}
