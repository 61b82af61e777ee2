/*
 * Spins the object named 3DWikiModel while the pointer is held on this element: horizontal mouse
 * movement turns it about Y, and on release it eases back to 90 degrees yaw at 150 degrees per
 * second.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class Wiki3DModel : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    private bool _mousePressed;
    Transform modelTransform;
    public void OnPointerDown(PointerEventData eventData)
    {
        modelTransform = GameObject.Find("3DWikiModel").transform;

        _mousePressed = true;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        _mousePressed = false;
    }

    private void Update()
    {
        if (_mousePressed && modelTransform != null)
        {
            // Scales mouse movement by -20, so dragging right turns the model the opposite way.
            float angle = -20 * Input.GetAxis("Mouse X");

            modelTransform.Rotate(0, angle, 0);
        }
        else if (modelTransform != null)
        {
            Quaternion from = Quaternion.Euler(0.0f, 90.0f, 0.0f);

            modelTransform.rotation = Quaternion.RotateTowards(modelTransform.rotation, from, 150 * Time.deltaTime);
        }
    }
}
