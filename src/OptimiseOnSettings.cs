/*
 * On Awake, destroys every object tagged MediumDelete when the saved texture quality is SIMPLE or
 * GOOD; with no settings instance or any other quality, nothing is removed.
 */
using UnityEngine;

public class OptimiseOnSettings : MonoBehaviour
{
    void Awake()
    {
        if (SettingsSave.Instance != null)
        {
            if (SettingsSave.Instance.currentTextureQuality == SettingsSave.GeneralQuality.SIMPLE || SettingsSave.Instance.currentTextureQuality == SettingsSave.GeneralQuality.GOOD)
            {
                GameObject[] objects = GameObject.FindGameObjectsWithTag("MediumDelete");

                foreach (GameObject obj in objects)
                {
                    Destroy(obj);
                }
            }
        }
    }


}
