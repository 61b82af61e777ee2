/*
 * A screen-space bar and label that follows an entity. Init binds the entity and moves the bar
 * under HealthBarManager's shrine bar parent, and Update places it over the entity's top position
 * every frame, with coordinates truncated to whole values. The fill, the text and the visibility
 * of the parts are set from outside through the public methods.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIShrineBar : MonoBehaviour
{
  [SerializeField] public Image _bar;
  [SerializeField] private Image _barBackground;
  [SerializeField] private TextMeshProUGUI _textBar;

  private BaseEntity _baseEntity;

  private RectTransform _rectTransform;

  public RectTransform GetRectTransform()
  {
    return _rectTransform;
  }

  private void Awake()
  {
    _rectTransform = transform.GetComponent<RectTransform>();
  }

  public void Init(BaseEntity baseEntity, Color color)
  {
    _baseEntity = baseEntity;

    // Reparent the shrine bar to the HealthBarManager
    transform.SetParent(HealthBarManager.Instance.ShrineBarsParent.transform);
  }

  private void Update()
  {
    // Nothing is positioned until Init has supplied an entity.
    if (_baseEntity == null)
    {
      return;
    }

    // ScreenSpace Position!
    Vector3 screenPosition = GameCamera.MainCamera.WorldToScreenPoint(_baseEntity.GetTopPosition());


    // Get it to display on pixel-perfect.

    _rectTransform.position = new Vector3((int)screenPosition.x, (int)screenPosition.y, (int)screenPosition.z);

    // Without a local player, the bar hides its parts and destroys its own object.
    if (WarpartyPlayer.Local == null)
    {
      DisableShrineUI();
      Destroy(gameObject);
    }
  }


  public void FillBar(float amount)
  {
    // Image fill amounts run from 0 to 1, so callers pass a fraction.
    _bar.fillAmount = amount;
  }

  public void Changetext(string Text)
  {
    _textBar.text = Text;
  }

  public void DisableBar()
  {
    // Hides the bar and background but leaves the text showing, unlike DisableShrineUI.
    _bar.enabled = false;
    _barBackground.enabled = false;
  }

  public void EnableShrineUI()
  {
    _bar.enabled = true;
    _barBackground.enabled = true;
    _textBar.enabled = true;
  }

  public void DisableShrineUI() // ShrineUI extends to manforts, barracks, etc
  {
    _bar.enabled = false;
    _barBackground.enabled = false;
    _textBar.enabled = false;
  }

}
