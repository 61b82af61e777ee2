// Stand-in for Rewired (input system): Rewired.Integration.UnityUI.RewiredStandaloneInputModule, the UI input module whose navigation, submit and cancel come from Rewired players' actions.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Rewired.Integration.UnityUI
{
	/// <summary>
	/// The standalone UI input module (pointer press, click, drag, scroll from the mouse) whose
	/// move, submit and cancel read the actions UIHorizontal, UIVertical, UISubmit and UICancel of
	/// the chosen Rewired players instead of Unity's input axes.
	/// </summary>
	public class RewiredStandaloneInputModule : StandaloneInputModule
	{
		public int[] rewiredPlayerIds = new int[] { 0 };
		public bool useAllRewiredGamePlayers;
		public bool useRewiredSystemPlayer;

		public RewiredStandaloneInputModule()
		{
			horizontalAxis = "UIHorizontal";
			verticalAxis = "UIVertical";
			submitButton = "UISubmit";
			cancelButton = "UICancel";
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			RewiredActionInput actionInput = GetComponent<RewiredActionInput>();
			if (actionInput == null)
			{
				actionInput = gameObject.AddComponent<RewiredActionInput>();
			}
			actionInput.module = this;
			m_InputOverride = actionInput;
		}

		/// <summary>The players whose actions drive the UI.</summary>
		internal IEnumerable<Player> Players()
		{
			if (!ReInput.isReady)
			{
				yield break;
			}
			if (useAllRewiredGamePlayers)
			{
				foreach (Player p in ReInput.players.AllPlayers)
				{
					if (p.id != ReInput.SystemPlayerId)
					{
						yield return p;
					}
				}
			}
			else if (rewiredPlayerIds != null)
			{
				foreach (int id in rewiredPlayerIds)
				{
					Player p = ReInput.players.GetPlayer(id);
					if (p != null)
					{
						yield return p;
					}
				}
			}
			if (useRewiredSystemPlayer && ReInput.players.SystemPlayer != null)
			{
				yield return ReInput.players.SystemPlayer;
			}
		}
	}

	/// <summary>The module's input: axes and buttons are Rewired actions of its players; the mouse is Unity's.</summary>
	public class RewiredActionInput : BaseInput
	{
		internal RewiredStandaloneInputModule module;

		public override float GetAxisRaw(string axisName)
		{
			float value = 0f;
			if (module != null)
			{
				foreach (Player p in module.Players())
				{
					value += p.GetAxis(axisName);
				}
			}
			return Mathf.Clamp(value, -1f, 1f);
		}

		public override bool GetButtonDown(string buttonName)
		{
			if (module != null)
			{
				foreach (Player p in module.Players())
				{
					if (p.GetButtonDown(buttonName))
					{
						return true;
					}
				}
			}
			return false;
		}
	}
}
