/*
 * Shows sHintToShow as an on-screen label while at least one player-team entity is inside this
 * trigger collider. Entering adds player-team entities once each, exiting removes any listed
 * entity, and OnGUI draws the label whenever the list is not empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

[RequireComponent(typeof(Collider))]
public class ShowHintZone : MonoBehaviour
{
	
    public string sHintToShow = string.Empty;

    protected List<BaseEntity> aEntitiesInZone = new List<BaseEntity>();


    private void OnTriggerEnter(Collider collider)
    {
        BaseEntity oEntity = collider.gameObject.GetComponent<BaseEntity>();
        if (oEntity != null && oEntity.eTeamSetting == BaseEntity.EentityTeams.TEAM_Player)
        {
            if (!aEntitiesInZone.Contains(oEntity))
            {
                aEntitiesInZone.Add(oEntity); 
                
            }
                
        }

    }
    
    private void OnTriggerExit(Collider collider)
    {
        BaseEntity oEntity = collider.gameObject.GetComponent<BaseEntity>();
        if (oEntity != null)
            if (aEntitiesInZone.Contains(oEntity))
            {
                aEntitiesInZone.Remove(oEntity); 
                
            }

    }

    private void OnGUI()
    {
        
        if(aEntitiesInZone.Count > 0)
        {
            // A 300 by 60 box centred horizontally, with its top edge at the vertical middle of
            // the screen.
            GUI.Label(new Rect(Screen.width/2f - 150, Screen.height/2f, 300, 60), sHintToShow);

        }
    }


    private void OnDrawGizmos() {
        Gizmos.DrawIcon(transform.position, "SpeechBubble", true);    
    }

}
