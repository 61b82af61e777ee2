/*
 * Once the local player exists, sets its starting food, crystal and population cap. Then watches
 * population to fire an action the first time it reaches the cap.
 */
using System.Collections;
using UnityEngine;

public class CampaignLevelSetup : MonoBehaviour
{
    private WarpartyPlayer _player;
    private PlayerResourceContainerComponent _resources;
    private PlayerPopulationManagerComponent _population;

    public int StartFood = 0;
    public int StartCrystal = 0;
    public int MaxPopulation = 0;

    public CampaignActionTrigger actionTriggerOnMaxPopulation;

    public bool checkForMaxPop;

    private void Start()
    {
        StartCoroutine(WaitForPlayerPrefab());
    }

    private void Update()
    {
        if (_player != null)
        {
            if (checkForMaxPop && _population != null && _population.CurrentPopulationCost >= _population.currentPopulationCap)
            {
                // Cleared first so the action fires only once.
                checkForMaxPop = false;
                actionTriggerOnMaxPopulation.ExecuteAction();
            }
        }
    }

    private IEnumerator WaitForPlayerPrefab()
    {
        // Polls each frame until the level state exists and a local player is set.
        while (_player == null)
        {
            if (LevelGameState.Instance != null)
            {
                _player = WarpartyPlayer.Local;
            }
            yield return new WaitForEndOfFrame();
        }

        _resources = _player.GetComponent<PlayerResourceContainerComponent>();
        if (_resources != null)
        {
            // Changes by the difference to land on the exact start amount. With 50 food and
            // StartFood 200, the change is 150.
            _resources.ChangeFoodAmount(-_resources.iCurrentFood + StartFood);
            _resources.ChangeCrystalAmount(-_resources.iCurrentCrystal + StartCrystal);
        }

        _population = _player.GetComponent<PlayerPopulationManagerComponent>();
        if (_population != null)
        {
            _population.MaxPopulationCap = MaxPopulation;
        }
    }

    public void Win()
    {
        Debug.LogWarning("[devteam] I removed a line here, if this is being triggered, reenable the underlaying line");
    }
}
