using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Empty component with placeholder lifecycle methods; it only carries the WaitAndHide coroutine.
/// </summary>
public class ScrollRectConsole : MonoBehaviour {
    // Start is called before the first frame update
    void Start() {
        
    }

    // Update is called once per frame
    void Update() {
        
    }

    /// <summary>
    /// Yields three end-of-frame waits and then finishes; it hides nothing and changes no state
    /// itself.
    /// </summary>
    public IEnumerator WaitAndHide() {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
    }
}
