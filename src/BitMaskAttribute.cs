using UnityEngine;
using System;
#if UNITY_EDITOR
using UnityEditor;
#endif

public class BitMaskAttribute : PropertyAttribute 
{
    public System.Type propType;
    public BitMaskAttribute (System.Type aType) {
        propType = aType;
    }
}
