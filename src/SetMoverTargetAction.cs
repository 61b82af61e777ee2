/*
 * A component whose Start and Update hooks are empty, so it has no behaviour of its own.
 */
using UnityEngine;

public class SetMoverTargetAction : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
