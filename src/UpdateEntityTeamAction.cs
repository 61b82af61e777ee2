/*
 * Moves the unit carried by a unit trigger to the configured team and hands its ownership to
 * WarpartyPlayer.Local. Triggers that carry no unit are ignored.
 */
using RewiredConsts;
using UnityEngine;

public class UpdateEntityTeamAction : LevelAction
{
    public BaseEntity.EentityTeams newTeam = BaseEntity.EentityTeams.TEAM_Player;

    public override void DoAction(ITrigger trigger, bool instantSequence)
    {
        base.DoAction(trigger, instantSequence);

        if(trigger is IUnitTrigger)
        {
            IUnitTrigger _unitTrigger = (IUnitTrigger)trigger;
            if(_unitTrigger != null)
            {
                Entity_Unit _unit = _unitTrigger.TriggeringUnit;
                if(_unit != null)
                {
                    // The team is stored twice, as a byte taken from the enum value and as the
                    // enum itself, so both are written together.
                    _unit.iTeamID = (byte)newTeam;
                    _unit.eTeamSetting = newTeam;
                    _unit.SetOwner(WarpartyPlayer.Local);

                    if(enableDebugLogs)
                    {
                        Debug.Log("UpdateEntityTeamAction " + _unit.name + " newteam: " + newTeam);
                    }
                }
            }
        }
    }
}
