/*
 * Makes one lobby spawn slot clickable. Each slot's index is its sibling position under its
 * parent. A left click claims the slot, or releases it when it is already held. A right click
 * releases it. Claims go to the local player or, for the host, to an AI lobby player, through
 * CmdRequestSpawning. The number shown on the slot is rebuilt from the lobby players'
 * spawnLocationIndex values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LobbySpawnButton : MonoBehaviour, IPointerClickHandler, IEventSystemHandler, IPointerEnterHandler, IPointerExitHandler
{
  public int currentPlayerNumber = -1;
  public Action onLeftClick;
  public Action onRightClick;
  private int _spawnIndex;
  private Text _playerIndexText;
  private Image _image;
  /// <summary>
  /// Every button adds itself here in Awake.
  /// </summary>
  private static List<LobbySpawnButton> _allButtons = new List<LobbySpawnButton>();
  private Color _startColor;

  private void Awake()
  {
    LobbySpawnButton._allButtons.Add(this);
    // Nulling first ensures each delegate carries exactly the one handler added below.
    this.onLeftClick = null;
    this.onRightClick = null;
    this.onLeftClick += new Action(this.SelectSpawnPosition);
    this.onRightClick += new Action(this.DeselectSpawnPosition);
    // The slot's identity depends on hierarchy order, so reordering siblings changes which spawn
    // index a button represents.
    this._spawnIndex = this.transform.GetSiblingIndex();
    this._playerIndexText = this.GetComponentInChildren<Text>(true);
    this._image = this.GetComponent<Image>();
    this._startColor = this._image.color;
  }

  private void Start()
  {
    this.RecalculateNumbers();
  }

  public void RecalculateNumbers()
  {
    // The first player whose spawn index matches supplies the shown number; with no match, -1
    // hides it.
    foreach (WarpartyLobbyPlayer allGamePlayer in WarpartyLobbyPlayer.AllGamePlayers)
    {
      if (allGamePlayer.spawnLocationIndex == this._spawnIndex)
      {
        this.SetPlayerNumber(allGamePlayer.playerNumber);
        return;
      }
    }
    this.SetPlayerNumber(-1);
  }

  private void SelectSpawnPosition()
  {
    if (LobbySettingsManager.Instance.GameStarted || !(bool) (UnityEngine.Object) WarpartyLobbyPlayer.Local)
      return;
    // Acts as a toggle: the host clicking a slot held by an AI, or anyone clicking the slot they
    // already hold, releases it instead.
    if (WarpartyLobbyPlayer.Local.OwnedByCurrentHost && (bool) (UnityEngine.Object) WarpartyLobbyPlayer.AllAi.Find((Predicate<AIWarpartyLobbyPlayer>) (x => x.spawnLocationIndex == this._spawnIndex)) || WarpartyLobbyPlayer.Local.playerNumber == this.currentPlayerNumber && WarpartyLobbyPlayer.Local.spawnLocationIndex == this._spawnIndex)
      this.DeselectSpawnPosition();
    else if (!WarpartyLobbyPlayer.Local.OwnedByCurrentHost)
    {
      WarpartyLobbyPlayer.Local.CmdRequestSpawning(this._spawnIndex, this._spawnIndex);
    }
    else
    {
      // A host who is already placed, or is an observer, fills the slot with the first unplaced AI
      // (index -1). Without such an AI, the host moves there instead.
      if (WarpartyLobbyPlayer.Local.spawnLocationIndex >= 0 || WarpartyLobbyPlayer.Local.PlayerIsObserver)
      {
        AIWarpartyLobbyPlayer warpartyLobbyPlayer = WarpartyLobbyPlayer.AllAi.Find((Predicate<AIWarpartyLobbyPlayer>) (x => x.spawnLocationIndex == -1));
        if ((bool) (UnityEngine.Object) warpartyLobbyPlayer)
        {
          warpartyLobbyPlayer.CmdRequestSpawning(this._spawnIndex, this._spawnIndex);
          return;
        }
      }
      WarpartyLobbyPlayer.Local.CmdRequestSpawning(this._spawnIndex, this._spawnIndex);
    }
  }

  private void DeselectSpawnPosition()
  {
    if (LobbySettingsManager.Instance.GameStarted)
      return;
    // The host's release removes an AI on this slot first; otherwise the slot is only freed if the
    // local player holds it.
    if (WarpartyLobbyPlayer.Local.OwnedByCurrentHost)
    {
      AIWarpartyLobbyPlayer warpartyLobbyPlayer = WarpartyLobbyPlayer.AllAi.Find((Predicate<AIWarpartyLobbyPlayer>) (x => x.spawnLocationIndex == this._spawnIndex));
      if ((bool) (UnityEngine.Object) warpartyLobbyPlayer)
      {
        warpartyLobbyPlayer.CmdRequestSpawning(-1, this._spawnIndex);
        return;
      }
    }
    if (WarpartyLobbyPlayer.Local.spawnLocationIndex != this._spawnIndex)
      return;
    // Passing -1 as the first argument, with the slot index as the second, is how a release is
    // requested.
    WarpartyLobbyPlayer.Local.CmdRequestSpawning(-1, this._spawnIndex);
  }

  public void OnPointerClick(PointerEventData eventData)
  {
    if (this.onLeftClick != null && eventData.button == PointerEventData.InputButton.Left)
      this.onLeftClick();
    else if (this.onRightClick != null && eventData.button == PointerEventData.InputButton.Right)
      this.onRightClick();
  }

  public void SetPlayerNumber(int number)
  {
    if ((UnityEngine.Object) this._playerIndexText == (UnityEngine.Object) null)
      return;
    this._playerIndexText.text = number.ToString();
    // Negative numbers hide the label; currentPlayerNumber is only updated when a label exists.
    this._playerIndexText.gameObject.SetActive(number >= 0);
    this.currentPlayerNumber = number;
  }

  public void OnPointerEnter(PointerEventData eventData)
  {
    if ((bool) (UnityEngine.Object) LobbySettingsManager.Instance && LobbySettingsManager.Instance.GameStarted || !(bool) (UnityEngine.Object) this._image)
      return;
    // Hover adds 0.2 to red, green and blue of the colour captured in Awake, e.g. 0.5 grey becomes
    // 0.7; OnPointerExit restores it.
    this._image.color = this._startColor + new Color(0.2f, 0.2f, 0.2f);
  }

  public void OnPointerExit(PointerEventData eventData)
  {
    this._image.color = this._startColor;
  }
}
