/*
 * Stores attack speed and base DPS for each unit, looked up by faction and name code, and returns
 * them together or one at a time.
 */
using Steamworks;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "UnitAttackSpeedData", menuName = "Data/UnitAttackSpeedData", order = 1)]
public class UnitAttackSpeedStats : ScriptableObject
{
    [SerializeField]
    List<UnitAttackSpeedData> _unitAttackSpeedData = new List<UnitAttackSpeedData>();

    [System.Serializable]
    public class UnitAttackSpeedData
    {
        public FactionType           faction;
        public string                nameCode;
        public float                 attackSpeed;
        public float                 baseDps;    
    }

    /// <summary>
    /// Searches the list in order and returns the first match as (attack speed, base DPS); with no
    /// match it returns (-1, -1).
    /// </summary>
    public Vector2 GetUnitStats(FactionType faction,string nameCode)
    {
        for (int i = 0; i < _unitAttackSpeedData.Count; i++)
        {
            if (_unitAttackSpeedData[i].nameCode == nameCode && _unitAttackSpeedData[i].faction == faction)
            {
                return new Vector2(_unitAttackSpeedData[i].attackSpeed, _unitAttackSpeedData[i].baseDps);
            }
        }
        return new Vector2(-1,-1);
    }

    /// <summary>
    /// Returns -1 when no unit matches, because it passes on GetUnitStats' result.
    /// </summary>
    public float GetUnitAttackSpeed(FactionType faction, string nameCode)
    {
        return GetUnitStats(faction, nameCode).x;
    }

    public float GetUnitBaseDps(FactionType faction, string nameCode)
    {
        return GetUnitStats(faction, nameCode).y;
    }
}
