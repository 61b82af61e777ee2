using UnityEngine;

/// <summary>
/// Empty component holding only placeholder lifecycle methods.
/// </summary>
public class SettlementResearchUI : MonoBehaviour {
    // Start is called before the first frame update
    void Start() {
        
    }

    // Update is called once per frame
    void Update() {
        
    }
}
