/*
 * A scene component for one mission objective, linked into a tree through a parent and a list of
 * children. FormatTextAndIcons builds display text from the objective data. It swaps icon codes
 * for sprite tags once, then keeps a substituted value in place across later calls. UpdateState
 * records a new state and pushes it up the tree, where the parent follows its children.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Objective : MonoBehaviour
{
    public ObjectiveDescriptionData oData;
    public ObjectivesManager oManager;
    public Objective oParentObjective;
    public ObjectiveState eObjectiveState;
    public EObjectiveType eObjectiveType;
    public List<Objective> aChildObjectives = new List<Objective>();

    public static float COMPLETED_OBJECTIVE_LIFE_TIME = 15f;
    protected float timeCompleted;
    public const string REPLACE_TAG = "[value]";
    public string formattedText = string.Empty;
    /// <summary>
    /// Position and length of the last substituted value inside formattedText; both stay -1 until
    /// the first substitution.
    /// </summary>
    int replacedValueStartIndex = -1;
    int replacedValueLength = -1;

    public string scenename
    {
        get { return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name; }
    }

    public bool CompletedAndOutdated
    {
        // Uses unscaled real time, so time scale does not delay expiry. Example: completed at 100
        // s, it counts as outdated from 115 s.
        get { return eObjectiveState == ObjectiveState.Completed && Time.realtimeSinceStartup - timeCompleted >= COMPLETED_OBJECTIVE_LIFE_TIME; }
    }

    public void FormatTextAndIcons(string replacingValue = "")
    {
        if (oData == null) return;

        // Empty formattedText marks the first call; icon codes are replaced only then, because
        // later calls work on the already converted text.
        bool freshText = formattedText.Length == 0;
        if (freshText)
            formattedText = oData.sName;

        foreach (var iter in Data.UISettings.texticons)
        {
            if (freshText && oData.sName.Contains(iter.code))
                formattedText = formattedText.Replace(iter.code, "<sprite name=" + iter.code + ">");
        }

        // First substitution records where the tag stood. Example: for 'Kill [value] wolves' with
        // value '3', start index 5 and length 1 are stored.
        if (formattedText.Contains(REPLACE_TAG) && replacingValue.Length > 0)
        {
            replacedValueStartIndex = formattedText.IndexOf(REPLACE_TAG);
            formattedText = formattedText.Replace(REPLACE_TAG, replacingValue);
            replacedValueLength = replacingValue.Length;
        }
        else if (replacedValueStartIndex > -1)
        {
            // Later calls overwrite the previous value in place. Continuing the example, passing
            // '10' removes one character at index 5 and inserts two, giving 'Kill 10 wolves'.
            formattedText = formattedText.Remove(replacedValueStartIndex, replacedValueLength);
            formattedText = formattedText.Insert(replacedValueStartIndex, replacingValue);
            replacedValueLength = replacingValue.Length;
        }
    }

    public void UpdateState(ObjectiveState newState)
    {
        eObjectiveState = newState;

        if (newState == ObjectiveState.Completed)
        {
            timeCompleted = Time.realtimeSinceStartup;
        }
        if (oParentObjective != null)
        {
            switch (newState)
            {
                case ObjectiveState.Inactive:

                    bool check_active = false;

                    foreach (Objective childObjective in oParentObjective.aChildObjectives)
                    {
                        if (childObjective.eObjectiveState == ObjectiveState.Active)
                            check_active = true;
                    }

                    // The parent goes inactive only when none of its children is active.
                    if (!check_active)
                        oParentObjective.UpdateState(ObjectiveState.Inactive);

                    break;

                case ObjectiveState.Active:
                    // An active child reactivates an inactive parent but leaves a completed or
                    // failed parent unchanged.
                    if (oParentObjective.eObjectiveState == ObjectiveState.Inactive)
                    {
                        oParentObjective.UpdateState(ObjectiveState.Active);
                    }
                    break;

                case ObjectiveState.Completed:

                    bool check_complete = false;

                    foreach (Objective childObjective in oParentObjective.aChildObjectives)
                    {
                        if (childObjective.eObjectiveState != ObjectiveState.Completed)
                            check_complete = true;
                    }

                    // check_complete is set when any child is not yet completed, so the parent
                    // completes only when every child has.
                    if (!check_complete)
                        oParentObjective.UpdateState(ObjectiveState.Completed);

                    break;

                case ObjectiveState.Failed:
                    // One failed child fails an active parent; the recursion then continues up to
                    // that parent's parent.
                    if (oParentObjective.eObjectiveState == ObjectiveState.Active)
                    {
                        oParentObjective.UpdateState(ObjectiveState.Failed);
                    }
                    break;
            }
        }
    }
}
