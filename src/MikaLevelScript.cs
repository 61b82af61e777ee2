/*
 * Finds a spawned object by exact name and caches its health component. Once that health falls
 * below healthToTrigger, it executes actionTrigger exactly once.
 */
using System.Collections;
using UnityEngine;

public class MikaLevelScript : MonoBehaviour
{
	public CampaignActionTrigger actionTrigger;

	public float healthToTrigger;

	private bool triggered;

	private EntityHealthComponent health;

	private GameObject Mika;

	private void Start()
	{
		this.StartCoroutine(WaitForMika());
	}

	private void Update()
	{
		if (!triggered && health != null && health.GetHealth() < healthToTrigger)
		{
			triggered = true;
			if (actionTrigger != null)
			{
				actionTrigger.ExecuteAction();
			}
		}
	}

	private IEnumerator WaitForMika()
	{
		// Retries the name lookup once per frame until the object exists. Update does nothing
		// until health is set.
		while (Mika == null)
		{
			Mika = GameObject.Find("Entity_Chieftain_Mika_protector_noSkills(Clone)");
			yield return new WaitForEndOfFrame();
		}
		health = Mika.GetComponent<EntityHealthComponent>();
	}
}
