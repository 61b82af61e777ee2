using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

// Construction ability manager with ability additions
[Serializable]
public class EditConstructionAbilityManager : MonoBehaviour
{
    //Manually add in gameobject with construction ability to activate
    [SerializeField] public List<GameObject> ConstructionAbilities = new List<GameObject>();
}
