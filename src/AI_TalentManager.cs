using UnityEngine;

/// <summary>
/// Picks the AI player's talents. Whenever the player's TalentManager is in a talent phase (1 to
/// 3) and no talent of that phase was taken yet, it takes the blue or the red talent of the phase.
/// </summary>
[System.Serializable]
public class AI_TalentManager
{
    /// <summary>
    /// Chance of taking the blue talent when a phase offers both.
    /// </summary>
    [Range(0f, 1f)]
    public float BlueTalentChance = 0.5f;

    private AIPlayer _player;

    public void Initialize(AIPlayer player)
    {
        _player = player;
    }

    /// <summary>
    /// Called on each talent turn of the AI; takes at most one talent.
    /// </summary>
    public void CheckForTalents()
    {
        if (_player == null)
            return;

        TalentManager talentManager = _player.PlayerTalentManager;
        if (talentManager == null || talentManager.Talents == null)
            return;

        int phase = talentManager.AtPhase();
        if (phase < 1 || phase > 3)
            return;

        // One talent per phase: the phase stays current until its research completes, so a talent
        // already taken for it must not be followed by the other one.
        foreach (SaveGame.TalentSave completedTalent in talentManager.completedTalents)
        {
            if (completedTalent.phase == phase)
                return;
        }

        Talent blueTalent = talentManager.GetBlueTalent();
        Talent redTalent = talentManager.GetRedTalent();

        Talent chosenTalent;
        if (blueTalent != null && redTalent != null)
        {
            chosenTalent = Random.value < BlueTalentChance ? blueTalent : redTalent;
        }
        else
        {
            chosenTalent = blueTalent != null ? blueTalent : redTalent;
        }

        if (chosenTalent == null)
            return;

        talentManager.CompleteAIPhase(phase, chosenTalent.TalentName);
    }
}
