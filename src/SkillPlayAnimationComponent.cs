using System.Linq;
using UnityEngine;

/// <summary>
/// A skill component that plays an animation
/// </summary>
public class SkillPlayAnimationComponent : BaseSkillComponent {

	/// <summary>
	/// The id for the animation that is supposed to be played inside the action node of an AnimationController
	/// </summary>
	[Tooltip("The id for the animation that is supposed to be played inside the action node of an AnimationController")]
	public int iActionAnimationID;

	/// <summary>
	/// Can this skill be interupted by rightclicking the ground while in the animation
	/// </summary>
	[Header("Animation Canceling")]
	[Tooltip("Can this skill be interupted by rightclicking the ground while in the animation")]
	public bool bInputCancelsSkillCast;

	/// <summary>
	/// Can this skill be interupted by damage
	/// </summary>
	[Tooltip("Can this skill be interupted by damage")]
	public bool bDamageCancelsSkillCast;

	[Tooltip("Can this skill be interupted by crowd control")]
	public bool bCrowdcontrolCancelsSkillCast = true;

	[Tooltip("Can we start moving once we finished casting?")]
	public bool bReleaseLockAfterNotify = true;

	public bool bFaceTargetOnAnimationStart = true;
	/// <summary>
	/// bool used to determine whether we can still be interupted. Some skills still play animation offscreen on the unit, such as projectiles from far away, for
	/// which we don't want to be able to cancel that cast
	/// </summary>
	protected bool bCurrentlyPlayingThisAnimation;

	/// <summary>
	/// Event that is invoked when the animation is on the action node and send notification that a relevant frame has been reached
	/// </summary>
	[Header("Events")]
	public EventSkillEvent EventOnAnimationNotifyServer = new EventSkillEvent();
	public EventSkillEvent EventOnAnimationNotifyClient = new EventSkillEvent();
	/// <summary>
	/// Event that is invoked when the animation reaches the cast node
	/// </summary>
	public EventSkillEvent EventOnAnimationEndedServer = new EventSkillEvent();
	public EventSkillEvent EventOnAnimationEndedClient = new EventSkillEvent();
	public EventSkillEvent EventOnAnimationStartedServer = new EventSkillEvent();
	public EventSkillEvent EventOnAnimationStartedClient = new EventSkillEvent();

	public override void InitOnServer() {
		base.InitOnServer();

		// Only the host subscribes here, so AnimatorChangedState is wired only on the server.
		oEntityAnimator.EventChangedAnimatorState.AddListener(AnimatorChangedState);
	}

	private EntityAnimatorEventHandler m_oEntityAnimator;
	public EntityAnimatorEventHandler oEntityAnimator
	{
		get
		{
			if(m_oEntityAnimator == null)
			{
				m_oEntityAnimator = oSkill.oSkillUser.AnimatorHandler;
			}
			return m_oEntityAnimator;
		}
	}


	public void SkillEventListener_StartAnimation()
	{
		// Set on every peer that runs this listener; notify and end handlers ignore animations
		// started by anything else.
		bCurrentlyPlayingThisAnimation = true;

		if (isServer)
		{
			EventOnAnimationStartedServer.Invoke();
		}

		if (isClient)
		{
			EventOnAnimationStartedClient.Invoke();
		}
	}

	/// <summary>
	/// if we are this animator we will invoke the eventhandler upon reaching the specified animation event
	/// </summary>
	public void OnAnimationActionnotify(EntityAnimatorEventHandler.AnimatorEventNotifyType type, EntityAnimatorEventHandler.EAnimatorState animationState, EntityAnimatorEventHandler animatorEventHandler)
	{
		if (bCurrentlyPlayingThisAnimation)
		{
			// Only the action notify type fires the events; other notify types are ignored.
			if (type == EntityAnimatorEventHandler.AnimatorEventNotifyType.AEN_Action)
			{
				if (isServer)
				{
					EventOnAnimationNotifyServer.Invoke();

				}
				if (isClient)
				{
					EventOnAnimationNotifyClient.Invoke();
				}
			}
		}
	}

	/// <summary>
	/// if we are this animator we will invoke the eventhandler upon reaching the cast node
	/// </summary>
	public void AnimatorChangedState(EntityAnimatorEventHandler.EAnimatorState prevState, EntityAnimatorEventHandler.EAnimatorState currState, EntityAnimatorEventHandler animator)
	{
		// Fires once on leaving the action state, whatever state comes next.
		if (bCurrentlyPlayingThisAnimation && prevState == EntityAnimatorEventHandler.EAnimatorState.EAS_Action && currState != EntityAnimatorEventHandler.EAnimatorState.EAS_Action)
		{
			// Cleared before the events so listeners that restart the animation set it again.
			bCurrentlyPlayingThisAnimation = false;
			if (isServer)
			{
				EventOnAnimationEndedServer.Invoke();
			}
			if (isClient)
			{
				EventOnAnimationEndedClient.Invoke();
			}
		}
		
	}
}
