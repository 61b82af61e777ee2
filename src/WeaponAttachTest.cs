/*
 * At Start, spawns optional left and right weapon prefabs at named sockets in this object's
 * hierarchy and parents them there. Each side is skipped if its prefab is unset or its socket is
 * not found.
 */
using UnityEngine;

public class WeaponAttachTest : MonoBehaviour {

    public GameObject oLeftWeaponModel;
    public GameObject oRightWeaponModel;

    [Header("Left")]
    public string sLeftSocketName = "L_MeleeWeapon";
    /// <summary>
    /// Euler angles applied after the socket's rotation, so they act in the socket's local frame.
    /// </summary>
    public Vector3 vLeftRotation = Vector3.zero;
    /// <summary>
    /// Added to the socket's world position, so the offset is in world space rather than socket
    /// space.
    /// </summary>
    public Vector3 vLeftOffset = Vector3.zero;

    [Header("Right")]
    public string sRightSocketName = "R_MeleeWeapon";
    public Vector3 vRightRotation = Vector3.zero;
    public Vector3 vRightOffset = Vector3.zero;

    void Start()
    {
        if (oLeftWeaponModel != null)
        {
            Transform handSocket = transform.FindDeepChild(sLeftSocketName);
            if (handSocket != null)
            {
                GameObject goWeapon = Instantiate(oLeftWeaponModel, handSocket.position + vLeftOffset, handSocket.rotation * Quaternion.Euler(vLeftRotation));
                // Setting parent this way keeps the spawned weapon's world pose, so from then on
                // it follows the socket with the offset and rotation already baked in.
                goWeapon.transform.parent = handSocket;
            }
        }

        if (oRightWeaponModel != null)
        {
            Transform handSocket = transform.FindDeepChild(sRightSocketName);
            if (handSocket != null)
            {
                // Uses the same placement rule as the left side, with the right-hand settings.
                GameObject goWeapon = Instantiate(oRightWeaponModel, handSocket.position + vRightOffset, handSocket.rotation * Quaternion.Euler(vRightRotation));
                goWeapon.transform.parent = handSocket;
            }
        }
    }

}
