using UnityEngine;

/// <summary>
/// Should be derived from to create skill functionalities. All components of a skill are requested to satisfy certain functions to allow
/// skills to be completely modular and take advantage of shared logic between skills.
/// </summary>
/// <seealso cref="CursorSettings"/>
[RequireComponent(typeof(BaseSkill))]
public class BaseSkillComponent :WarpartyNetworkBehaviour {

	/// <summary>
	/// convenient access to the parent BaseSkill object
	/// </summary>
	private BaseSkill m_oSkill;
	public BaseSkill oSkill {
		get{
			// Resolved once and cached; RequireComponent keeps a BaseSkill on the same object.
			if (m_oSkill == null)
			{
				m_oSkill = GetComponent<BaseSkill>();
			}
			return m_oSkill;
		}
	}

	/// <summary>
	/// Subcomponents should override this to check if this skill can currently be cast
	/// </summary>
	/// <returns>true iff this component is satisfied to cast this skill</returns>
	public virtual bool CanCast()
	{
		return true;
	}
	
	/// <summary>
	/// Subcomponents can override this to switch the cursor based on this skills state
	/// </summary>
	/// <param name="oSettings">The new cursor settings, ignored if return false</param>
	/// <returns>true iff this component (and by extension the skill) wants to switch the cursor based on the state of this skill</returns>
	public virtual bool GetCursor(out CursorSettings oSettings)
	{
		// The out value must be assigned on every path even when it is ignored.
		oSettings = new CursorSettings();
		return false;
	}

	/// <summary>
	/// called server-side in BaseSkill.Init
	/// </summary>
	public virtual void InitOnServer()
	{

	}
	/// <summary>
	/// called client-side in BaseSkill.Init
	/// </summary>
	public virtual void InitOnClient()
	{

	}
}
