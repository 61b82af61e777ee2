/*
 * Lazily created singleton that holds the scene objects parenting the different bar groups, each
 * looked up by name once in the constructor.
 */
using UnityEngine;

public class HealthBarManager
{
    //Shared Instance
    static HealthBarManager instance = null;

    public HealthBarManager()
    {
		// GameObject.Find returns only active objects, so a parent that is missing or inactive
		// when Instance is first read stays null for the life of the instance.
		HPBarsParent = GameObject.Find ("HPBars");
		UnitHPBarsParent = GameObject.Find ("UnitHPBars");
		ChieftainHPBarsParent = GameObject.Find ("ChieftainHPBars");
		BuildingHPBarsParent = GameObject.Find ("BuildingHPBars");
		ShrineBarsParent = GameObject.Find ("ShrineBarLabel");
        ConstructionBarsParent = GameObject.Find("ConstructionBars");
        MiscHPBarsParent = GameObject.Find("MiscHPBars");
    }

    //Returns shared instance
    public static HealthBarManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new HealthBarManager();
            }
            return instance;
        }
    }

	public GameObject HPBarsParent { get; private set; }
	public GameObject UnitHPBarsParent { get; private set; }
	public GameObject ChieftainHPBarsParent { get; private set; }
	public GameObject BuildingHPBarsParent { get; private set; }
	public GameObject ShrineBarsParent { get; private set; }
	public GameObject ConstructionBarsParent { get; private set; }
    public GameObject MiscHPBarsParent { get; private set; }

    public void EnableAllHPBars(bool state)
	{
		// Only the HPBars object is toggled; the other parents are not touched here.
		HPBarsParent.SetActive (state);
	}
}
