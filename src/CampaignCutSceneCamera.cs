/*
 * Plays an animated cutscene on its own camera. StartCamera switches away from the main game
 * camera, hides fog of war, player input and UI, plays an Animator state, fades in from black, and
 * starts the timed actions. EndCamera waits EndCameraActionDelay seconds, fading to black during
 * the last one, then restores everything and runs the end action. Pressing Pause or Escape while
 * the cutscene is active runs QuitCutScene instead, which does the same restore after a one-second
 * fade and fires every delayed action at once. The _stoppedCutscene flag makes the scheduled
 * coroutines give up, so the restore happens only once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
[RequireComponent(typeof(Camera))]
[RequireComponent(typeof(Animator))]
public class CampaignCutSceneCamera : MonoBehaviour
{
	private Animator _animator;

	private Camera _cutSceneCamera;
    /// <summary>
    /// Seconds from StartCamera until the main camera is handed back, and the last of them is the
    /// fade to black. For example, 10 starts the fade at 9 s and restores at 10 s.
    /// </summary>
    public float EndCameraActionDelay;

    [SerializeField]
    public List<DelayedActions> ActionToTriggerOnDelay = new List<DelayedActions>();
    [SerializeField]
	public CampaignActionTrigger ActionToTriggerOnStart;
	[SerializeField]
	public CampaignActionTrigger ActionToTriggerOnEnd;

	public float FadeSpeed = 1f;

	private Image blackScreen;

	/// <summary>
	/// Shared by both fade coroutines, which each reset it when they begin.
	/// </summary>
	public float _alpha;

	private WarpartyPlayer _player;

	/// <summary>
	/// Fog state recorded by StartCamera, so fog is switched back on only if it was on before.
	/// </summary>
	private bool _fowEnabled = true;
	/// <summary>
	/// Set on quit. StartAllActions and EndCamera check it after each wait so they don't run their
	/// remaining steps.
	/// </summary>
	private bool _stoppedCutscene;
	private bool _isActive;

	private void Start()
	{
		_animator = GetComponent<Animator>();
		_cutSceneCamera = GetComponent<Camera>();

		GameCamera.MainCamera.enabled = true;
		_cutSceneCamera.enabled = false;

		FetchBlackScreenFader();
		blackScreen.color = new Color(0f, 0f, 0f, 0f);
	}

	private void Update()
	{
		// Fetched lazily because the local player may not exist yet. StartCamera dereferences
		// _player, so it needs this to have succeeded first.
		if (_player == null)
		{
			_player = WarpartyPlayer.Local;
		}

		if (!_isActive)
		{
			return;
		}

		if (InputController.Instance.GetButtonUp("Pause", false) || Input.GetKeyUp(KeyCode.Escape))
		{
			StartCoroutine(QuitCutScene());
			_stoppedCutscene = true;
			_isActive = false;
		}
	}

	private IEnumerator QuitCutScene()
	{
		// The one-second wait below matches the fade length at FadeSpeed 1.
		StartCoroutine(FadeToBlack());
		yield return new WaitForSeconds(1f);

		if (_fowEnabled)
		{
			_player.oRenderingManager.ToggleFogOfWar(true);
		}

		GameCamera.MainCamera.enabled = true;
		_cutSceneCamera.enabled = false;
		blackScreen.color = new Color(0f, 0f, 0f, 0f);

		// Runs every non-null delayed action right away, whatever its Delay.
		foreach (DelayedActions actionTrigger in ActionToTriggerOnDelay)
		{
			if (actionTrigger == null)
			{
				continue;
			}

			actionTrigger.ActionToTriggerOnDelay.ExecuteAction();
		}
		if (ActionToTriggerOnEnd)
		{
			ActionToTriggerOnEnd.ExecuteAction();
		}
		_player.InputEnabled = true;
		if (_player.playerUI)
		{
			_player.playerUI.ToggleVisibility(true);
		}

		GameCamera.Instance.EnableAfterCutscene();
	}

	/// <summary>
	/// Delays are sequential, each counted from the previous action. Delays 2 and 3 fire actions at
	/// 2 s and 5 s.
	/// </summary>
	private IEnumerator StartAllActions()
	{
		foreach (DelayedActions actionTrigger in ActionToTriggerOnDelay)
		{
			if (actionTrigger == null)
			{
				continue;
			}

			yield return new WaitForSeconds(actionTrigger.Delay);
			if (_stoppedCutscene)
			{
				break;
			}

			actionTrigger.ActionToTriggerOnDelay.ExecuteAction();
		}
	}

	private IEnumerator FadeFromBlack()
	{
		_alpha = 1f;
		while (_alpha > 0f)
		{
			if (_alpha < 0f)
			{
				_alpha = 0f;
			}
			blackScreen.color = new Color(0f, 0f, 0f, _alpha);
			yield return new WaitForEndOfFrame();
			// Alpha changes by FadeSpeed per second: 1 takes about one second and 2 about half a
			// second.
			_alpha -= Time.deltaTime * FadeSpeed;
		}
	}

	private IEnumerator FadeToBlack()
	{
		_alpha = 0f;
		while (_alpha < 1f)
		{
			if (_alpha > 1f)
			{
				_alpha = 1f;
			}
			blackScreen.color = new Color(0f, 0f, 0f, _alpha);
			yield return new WaitForEndOfFrame();
			_alpha += Time.deltaTime * FadeSpeed;
		}
	}

	public void StartCamera(string animationName)
	{
		_isActive = true;

		GameCamera.Instance.DisableBeforeCutscene();
        _fowEnabled = _player.oRenderingManager.IsFogOfWarEnabled();
        _player.oRenderingManager.ToggleFogOfWar(false);
        _player.InputEnabled = false;
        if (_player.playerUI)
        {
            _player.playerUI.ToggleVisibility(false);
        }

        GameCamera.MainCamera.enabled = false;
        _cutSceneCamera.enabled = true;

		// The animation drives this object's transform through the required Animator.
		_animator.Play(animationName);

		// These three coroutines run side by side on this component.
		StartCoroutine(FadeFromBlack());
        StartCoroutine(StartAllActions());
        StartCoroutine(EndCamera());
		if (ActionToTriggerOnStart)
		{
			ActionToTriggerOnStart.ExecuteAction();
		}
	}

    public IEnumerator EndCamera()
    {
        if (_stoppedCutscene)
        {
            yield break;
        }

        // One second is kept back for the FadeToBlack below.
        yield return new WaitForSeconds(EndCameraActionDelay - 1);

        if (_stoppedCutscene)
        {
            yield break;
        }

        StartCoroutine(FadeToBlack());
        yield return new WaitForSeconds(1);

        if (_stoppedCutscene)
        {
            yield break;
        }

        _isActive = false;
        if (_fowEnabled)
        {
            _player.oRenderingManager.ToggleFogOfWar(true);
        }
        GameCamera.MainCamera.enabled = true;
        _cutSceneCamera.enabled = false;
        blackScreen.color = new Color(0f, 0f, 0f, 0f);

        if (ActionToTriggerOnEnd)
        {
            ActionToTriggerOnEnd.ExecuteAction();
        }
        _player.InputEnabled = true;
        if (_player.playerUI)
        {
            _player.playerUI.ToggleVisibility(true);
        }

        GameCamera.Instance.EnableAfterCutscene();
    }

	private void FetchBlackScreenFader()
	{
		// The overlay is the Image on the "FadeToBlack" menu, the same one CampaignDialog fades.
		GameObject menu = UIManager.Instance.FindMenu("FadeToBlack");
		if (menu != null)
		{
			blackScreen = menu.GetComponent<Image>();
		}
	}
}
