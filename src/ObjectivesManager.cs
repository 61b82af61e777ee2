using System.Collections.Generic;
using UnityEngine;

public class ObjectivesManager : MonoBehaviour
{
    public static ObjectivesManager Instance;

    [Header("SubObjects - Do not edit unless you know what you are doing")]
    public Transform oOptionalObjectivesParent;
    public Transform oMainObjectivesParent;
    protected MissionObjectivesData oMissionObjectives;
    public List<Objective> aMainObjectives= new List<Objective>();
    public List<Objective> aOptionalObjectives= new List<Objective>();
    private float lastWindowUpdate;

    void Start()
    {
        if (Instance == null)
            Instance = this;
        else
        {
            Debug.LogError("Attempting to set " + this.name + " as the objective manager but " + Instance.name + " has already been set. Do you have multiple managers in the scene?", this);
            return;
        }
        
        // The window is hidden when the previous level's state exits.
        ObjectivesWindow.Instance.Show();
        if (Rewired.ReInput.isReady)
            ObjectivesWindow.Instance.FormatText();

        foreach (Objective objectiveIter in aMainObjectives)
        {
            if (objectiveIter != null)
            {
                objectiveIter.FormatTextAndIcons(string.Empty);

                foreach (Objective subObjectiveIter in objectiveIter.aChildObjectives)
                    subObjectiveIter.FormatTextAndIcons(string.Empty);
            }
        }

        foreach (Objective objectiveIter in aOptionalObjectives)
        {
            if (objectiveIter != null)
            {
                objectiveIter.FormatTextAndIcons(string.Empty);

                foreach (Objective subObjectiveIter in objectiveIter.aChildObjectives)
                    subObjectiveIter.FormatTextAndIcons(string.Empty);
            }
        }
    }

    void Update()
    {
        if (Time.realtimeSinceStartup - lastWindowUpdate >= 1f)
        {
            lastWindowUpdate = Time.realtimeSinceStartup;

            ObjectivesWindow.Instance.FormatText();
        }
    }
}
