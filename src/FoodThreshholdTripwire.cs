/*
 * Fires a level action when the local player's food crosses a threshold, that is, when the
 * previous amount fails the comparison and the new amount passes it. Start launches a coroutine
 * that waits for the static level-loaded flag before subscribing to the food change event.
 */
using UnityEngine;

public class FoodThreshholdTripwire : BaseTripwire, ITrigger
{
	public LevelAction levelAction;
	
	[Header("Threshhold settings")]
	public CompareType ThreshholdComparison = CompareType.ECT_GreaterOrEqualto;
	public int iThreshhold = 20;

	protected override void Start()
	{
		base.Start();
		StartCoroutine(CallOnLevelLoaded());
	}

	private System.Collections.IEnumerator CallOnLevelLoaded()
	{
		while (!s_levelHasLoaded)
		{
			yield return null;
		}
		OnLevelLoaded();
	}

	protected override void OnLevelLoaded()
	{
		base.OnLevelLoaded();

		WarpartyPlayer.Local.oPlayerResources.EventOnFoodChange.AddListener(OnFoodChanged);
	}

	protected void OnFoodChanged(int iprevFood,int iCurrentFood)
	{
		// This fires on the crossing only: with threshold 20 and greater-or-equal, food going from
		// 18 to 22 fires, 22 to 25 does not, and falling back below 20 arms it again.
		if(	TestCondition(iprevFood)==false 
			&& TestCondition(iCurrentFood) == true
			&& levelAction != null
			)
		{
			levelAction.DoAction(this, false);
		}
	}

	public override System.Collections.Generic.List<TripwireError> CheckForErrors()
	{
		System.Collections.Generic.List<TripwireError> buffer = base.CheckForErrors();

		if (levelAction == null)
		{
			buffer.Add(new TripwireError { errorMessage = "levelaction is null", severityLevel = ErrorSeverityLevel.ESL_Message, tripwireErrorTarget = gameObject });
		}

		return buffer;
	}
	public bool TestCondition(int inValue)
	{
		switch (ThreshholdComparison)
		{
			case CompareType.ECT_GreatherThen: return (inValue > iThreshhold);
			case CompareType.ECT_SmallerThen: return (inValue < iThreshhold);
			case CompareType.ECT_GreaterOrEqualto: return (inValue >= iThreshhold);
			case CompareType.ECT_SmallerOrEqualto: return (inValue <= iThreshhold);
			// Any other comparison value fails every test.
			default: return false;
		}
	}
}
