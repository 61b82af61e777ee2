/*
 * Drives a screen-space bar that follows one entity, showing health and, where one applies, a
 * stored or gatherable resource amount. Init is called with the entity, a layout configuration and
 * a bar type. It decides which bars apply, colours them, subscribes to health changes and
 * reparents the bar under a HealthBarManager group. Each frame, Update projects the entity's top
 * point to the screen, re-evaluates visibility and refreshes fill amounts.
 * CheckIfWeShouldRemainVisible is shared by Update and the health-changed event, and SetVisible
 * toggles only the images whose flags Init set.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIHealthBar : MonoBehaviour
{
	public enum EBarType
	{
		EBT_Allied,
		EBT_Neutral,
		EBT_Enemy
	}

	[SerializeField]
	private Image _hpBar;

	[SerializeField]
	private Image _hpShieldBar;

	[SerializeField]
	private Image _hpBarBackground;

	[SerializeField]
	private Image _resourceBar;

	[SerializeField]
	private Image _resourceBarBackground;

	private BaseEntity _baseEntity;

	private EntityStorageComponent _resourceComp;

	private EntityGatherComponent _gatherComp;

	private EntityHealthComponent _healthComp;

	private EntityAIBehaviourVillager _baseEntityVillagerBehaviour;

	/// <summary>
	/// Flags set in Init; they decide which images SetVisible toggles and which fills Update
	/// refreshes.
	/// </summary>
	private bool _isVillager;

	private bool _hasHealthComponent;

	private bool _hasResourceComponent;

	private bool _hasGatherComponent;

	/// <summary>
	/// Current visibility; SetVisible does nothing when asked for the value already stored here.
	/// </summary>
	private bool _visible;

	private RectTransform _rectTransform;

	private HPBarConfiguration _layoutConfig;

	/// <summary>
	/// True only when an entity was given and its owner is the local player; storage resource bars
	/// are shown only in that case.
	/// </summary>
	public bool OwnerIsLocalPlayer;

	public RectTransform GetRectTransform()
	{
		return _rectTransform;
	}

	public HPBarConfiguration GetLayoutConfig()
	{
		return _layoutConfig;
	}

	private void Awake()
	{
		_rectTransform = base.transform.GetComponent<RectTransform>();
	}

	private void OnDestroy()
	{
		// The flag is true exactly when Init subscribed, so the handler is removed only if it was
		// added.
		if (_hasHealthComponent)
		{
			_healthComp.OnHealthChanged -= CheckIfWeShouldRemainVisible;
		}
	}

	public void Init(BaseEntity baseEntity, HPBarConfiguration layoutConfig, EBarType barType)
	{
		OwnerIsLocalPlayer = baseEntity && baseEntity.GetOwner() == WarpartyPlayer.Local;
		_baseEntity = baseEntity;
		_layoutConfig = layoutConfig;
		base.transform.name = (((bool)baseEntity ? baseEntity.transform.name : "NoBaseEntity") + "_HPBar").ToString();
		if (baseEntity != null)
		{
			_resourceComp = baseEntity.GetComponent<EntityStorageComponent>();
			_gatherComp = baseEntity.GetComponent<EntityGatherComponent>();
			// Storage resources are shown only to the owning player; otherwise the gather branch
			// applies, and only to sources with a finite amount.
			if ((bool)_resourceComp && (bool)_resourceBar && (bool)_resourceBarBackground && OwnerIsLocalPlayer)
			{
				_hasResourceComponent = true;
				// Layout config colours are used only when the config exists and opts in;
				// otherwise the global UI settings colours apply.
				_resourceBar.color = ((layoutConfig == null || !layoutConfig.bOverrideResourceColours) ? Data.UISettings.resourceBarColor : layoutConfig.resourceBarColor);
				_resourceBarBackground.color = ((layoutConfig == null || !layoutConfig.bOverrideResourceColours) ? Data.UISettings.resourceBarBackgroundColor : layoutConfig.resourceBarBackgroundColor);
				_baseEntityVillagerBehaviour = _baseEntity.GetComponent<EntityAIBehaviourVillager>();
				if ((bool)_baseEntityVillagerBehaviour)
				{
					_isVillager = true;
				}
				// Fill is current over max as floats, e.g. 40 of 100 gives 0.4.
				_resourceBar.fillAmount = (float)_resourceComp.GetCurrentResource() / (float)_resourceComp.GetMaxResource();
			}
			else if ((bool)_gatherComp && !_gatherComp.HasInfiniteAmount && (bool)_resourceBar && (bool)_resourceBarBackground)
			{
				_hasGatherComponent = true;
				_resourceBar.color = ((layoutConfig == null || !layoutConfig.bOverrideResourceColours) ? Data.UISettings.resourceBarColor : layoutConfig.resourceBarColor);
				_resourceBarBackground.color = ((layoutConfig == null || !layoutConfig.bOverrideResourceColours) ? Data.UISettings.resourceBarBackgroundColor : layoutConfig.resourceBarBackgroundColor);
				_resourceBar.fillAmount = (float)_gatherComp.iCurrentResource / (float)_gatherComp.iMaxResource;
			}
			else
			{
				_hasResourceComponent = false;
				if ((bool)_resourceBar)
				{
					_resourceBar.enabled = false;
				}
				if ((bool)_resourceBarBackground)
				{
					_resourceBarBackground.enabled = false;
				}
			}
			_healthComp = baseEntity.HealthComponent;
			if ((bool)_healthComp && (bool)_hpBar && (bool)_hpBarBackground)
			{
				_hasHealthComponent = true;
				UISettings.HPColourSettings hPColourSettings;
				// Explicit layout colours win over the per-bar-type presets; any bar type other
				// than allied or enemy gets the neutral preset.
				if (layoutConfig != null && layoutConfig.bOverrideHPColours)
				{
					hPColourSettings = new UISettings.HPColourSettings
					{
						HPBackgroundColor = layoutConfig.HPBackgroundColor,
						HPColor = layoutConfig.HPColor,
						HPShieldColor = layoutConfig.HPShieldColor
					};
				}
				else
				{
					switch (barType)
					{
					case EBarType.EBT_Allied:
						hPColourSettings = Data.UISettings.AlliedHPBarSettings;
						break;
					case EBarType.EBT_Enemy:
						hPColourSettings = Data.UISettings.EnemyHPBarSettings;
						break;
					default:
						hPColourSettings = Data.UISettings.NeutralHPBarSettings;
						break;
					}
				}
				// Spectating observers see each owner's player colour in place of the preset
				// health colour, while the background keeps the preset.
				if ((bool)WarpartyPlayer.Local && WarpartyPlayer.Local.viewType == HumanPlayer.ViewType.OBSERVER_SPECTATOR && _healthComp.GetOwner() != null)
				{
					hPColourSettings.HPColor = _healthComp.GetOwner().cPlayerColor;
				}
				if ((bool)_hpBarBackground)
				{
					_hpBarBackground.color = hPColourSettings.HPBackgroundColor;
				}
				if ((bool)_hpBar)
				{
					_hpBar.color = hPColourSettings.HPColor;
				}
				if ((bool)_healthComp)
				{
					// Health changes re-run the visibility check as they happen, not only in
					// Update.
					_healthComp.OnHealthChanged += CheckIfWeShouldRemainVisible;
				}
				// The shield image is switched off in both branches, and nothing in this class
				// turns it back on.
				if ((bool)_hpShieldBar)
				{
					_hpShieldBar.enabled = false;
				}
			}
			else
			{
				_hasHealthComponent = false;
				if ((bool)_hpBar)
				{
					_hpBar.enabled = false;
				}
				if ((bool)_hpShieldBar)
				{
					_hpShieldBar.enabled = false;
				}
				if ((bool)_hpBarBackground)
				{
					_hpBarBackground.enabled = false;
				}
			}
			if ((object)HealthBarManager.Instance != null)
			{
				// Player units are tested first and buildings before other units, so an entity
				// that matches several tests goes under the first matching parent.
				if (baseEntity is Entity_PlayerUnit)
				{
					base.transform.SetParent(HealthBarManager.Instance.ChieftainHPBarsParent.transform);
				}
				else if (baseEntity.HasBuildingComponent)
				{
					base.transform.SetParent(HealthBarManager.Instance.BuildingHPBarsParent.transform);
				}
				else if (baseEntity is Entity_Unit)
				{
					base.transform.SetParent(HealthBarManager.Instance.UnitHPBarsParent.transform);
				}
				else
				{
					base.transform.SetParent(HealthBarManager.Instance.MiscHPBarsParent.transform);
				}
			}
			if ((bool)_rectTransform)
			{
				// X and Y scale come from the layout config; Z stays 1.
				_rectTransform.localScale = new Vector3(layoutConfig.scaleX, layoutConfig.scaleY, 1f);
			}
			SetVisible(false);
		}
		else
		{
			Debug.LogWarning("UI Health bar was initialized without having a base entity");
		}
	}

	private void Update()
	{
		if (_baseEntity == null)
		{
			SetVisible(false);
		}
		else
		{
			if (CampaignDialog.IsPlayingCutsceneDialog)
			{
				SetVisible(false);
				return;
			}
			// Projects the entity's top position plus the configured world offset into screen
			// space.
			Vector3 vector = GameCamera.MainCamera.WorldToScreenPoint(_baseEntity.GetTopPosition() + _layoutConfig.vWorldSpaceOffset);
			// Casting to int truncates, e.g. an x of 512.7 becomes 512, so the bar sits on whole
			// pixels.
			_rectTransform.position = new Vector3((int)vector.x, (int)vector.y, (int)vector.z);
			CheckIfWeShouldRemainVisible();
			if (_visible)
			{
				// Off-screen bars keep their visible state but skip fill updates until the point
				// is back on screen.
				if (vector.x < 0f || vector.x > (float)Screen.width || vector.y < 0f || vector.y > (float)Screen.height)
				{
					return;
				}
				if (_hasHealthComponent)
				{
					_hpBar.fillAmount = Mathf.Clamp01(_healthComp.GetHealth() / _healthComp.GetMaxHealth());
				}
				if (_hasResourceComponent)
				{
					if (_isVillager)
					{
						// Villagers re-read their active storage every frame, so the bar follows
						// whichever storage is current; the result may be null, hence the check
						// below.
						_resourceComp = _baseEntityVillagerBehaviour.oCurrentActiveStorageComponent;
					}
					if ((bool)_resourceComp)
					{
						_resourceBar.fillAmount = (float)_resourceComp.GetCurrentResource() / (float)_resourceComp.GetMaxResource();
					}
				}
				else if (_hasGatherComponent)
				{
					_resourceBar.fillAmount = (float)_gatherComp.iCurrentResource / (float)_gatherComp.iMaxResource;
				}
			}
		}
	}

	private void CheckIfWeShouldRemainVisible()
	{
		// Checks run in order: the entity must be visible and both the settings and the local
		// player must exist. Then damage or the showHealthBarNumbers setting shows the bar, and
		// failing those, only selection or mouse-over does. E.g. a full-health, unselected unit
		// with the setting off stays hidden.
		if (!_baseEntity.bIsVisible)
		{
			SetVisible(false);
		}
		else if (SettingsSave.Instance == null || WarpartyPlayer.Local == null)
		{
			SetVisible(false);
		}
		else if (_hasHealthComponent && _healthComp.GetHealth() < _healthComp.GetMaxHealth() || SettingsSave.Instance.showHealthBarNumbers)
		{
			SetVisible(true);
		}
		else if (_baseEntity.UIComponent._isSelected || WarpartyPlayer.Local.oMouseOverTargets.Contains(_baseEntity))
		{
			SetVisible(true);
		}
		else
		{
			SetVisible(false);
		}
	}

	public void SetVisible(bool visible)
	{
		if (_visible != visible)
		{
			_visible = visible;
			// Health images change only when a health component was found, and resource images
			// only when a storage or gather source was; other images stay as Init left them.
			if (_hasHealthComponent && (_hpBar.enabled != visible || _hpBarBackground.enabled != _visible))
			{
				_hpBar.enabled = _visible;
				_hpBarBackground.enabled = _visible;
			}
			if ((_hasResourceComponent || _hasGatherComponent) && (_resourceBar.enabled != _visible || _resourceBarBackground.enabled != _visible))
			{
				_resourceBar.enabled = _visible;
				_resourceBarBackground.enabled = _visible;
			}
		}
	}
}
