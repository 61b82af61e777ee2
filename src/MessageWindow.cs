/*
 * Shows a modal message with either one large button or two small buttons, reusing a shared
 * "MessageWindow" menu obtained from UIManager. The constructors store the text and callbacks,
 * then call Open. Open picks the layout by whether a right label exists and wires each button so
 * it first closes the window and then runs the caller's action. Update keeps the small labels
 * current, runs an optional countdown that closes the window and fires the right action, and
 * handles Esc. Close strips the listeners, reactivates every button, returns focus and clears this
 * window from WindowManager.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

public class MessageWindow : UIWindow
{
    string message;
    UnityAction buttonClickAction = null;
    UnityAction buttonClickActionLeft = null;
    UnityAction buttonClickActionRight = null;

    GameObject menuRoot;
    TextMeshProUGUI text;
    TextMeshProUGUI counterText;
    Button largeButton;
    Button smallButtonL;
    Button smallButtonR;

    float time;
    float _startTime;
    bool _timerStarted;
    float secondsTillClosure;

    GameObject lastSelectedButton;

    string singleButtonText = string.Empty;
    string leftButtonText = string.Empty;
    string rightButtonText = string.Empty;

    /// <summary>
    /// Single-button form, in which secondsTillClosure stays 0 so no countdown runs.
    /// singleButtonText must not be null because its Length is read, and an empty label is replaced
    /// with a placeholder.
    /// </summary>
    public MessageWindow(string message, string singleButtonText, UnityAction buttonClickAction = null)
    {
        ShowHand = true;
        this.message = message;
        this.singleButtonText = singleButtonText;
        this.buttonClickAction = buttonClickAction;
        if (singleButtonText.Length == 0)
        {
            this.singleButtonText = "Test single";
        }
        Open();
    }

    /// <summary>
    /// Two-button form, whose labels must not be null. If only the right label is empty, Open uses
    /// the single-button layout with an empty large label, because the layout choice rests only on
    /// the right label. The closeWithEsc value is replaced once Open runs, because both Init
    /// methods clear CanBeClosedWithEsc.
    /// </summary>
    public MessageWindow(string message, string leftButtonText, string rightButtonText, UnityAction buttonClickActionLeft, UnityAction buttonClickActionRight = null, float secondsTillClosure = 0.0f, bool closeWithEsc = true)
    {
        CanBeClosedWithEsc = closeWithEsc;
        ShowHand = true;
        this.message = message;
        this.leftButtonText = leftButtonText;
        this.rightButtonText = rightButtonText;
        this.buttonClickActionLeft = buttonClickActionLeft;
        this.buttonClickActionRight = buttonClickActionRight;
        this.secondsTillClosure = secondsTillClosure;
        if (leftButtonText.Length == 0 && rightButtonText.Length == 0)
        {
            this.leftButtonText = "Test left";
            this.rightButtonText = "Test right";
        }
        Open();
    }

    public override void Open()
    {
        base.Open();

        // Captured before the menu is activated so that Close can hand focus back to whatever was
        // selected beforehand.
        lastSelectedButton = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;

        _timerStarted = false;

        menuRoot = UIManager.Instance.ActivateMenu("MessageWindow", true);

        largeButton = UIManager.Instance.FindButton(menuRoot.transform, "LargeButton");
        smallButtonL = UIManager.Instance.FindButton(menuRoot.transform, "SmallButtonL");
        smallButtonR = UIManager.Instance.FindButton(menuRoot.transform, "SmallButtonR");

        text = UIManager.Instance.FindTextMeshProUGUI(menuRoot.transform, "Text");
		counterText = UIManager.Instance.FindTextMeshProUGUI(menuRoot.transform, "CounterText");

		counterText.gameObject.SetActive(false);// turned off by default
		// Any nonzero value enables the counter, including a negative one, which closes on the
		// first visible Update. The start time actually used is taken in Update.
		if (secondsTillClosure != 0.0f)
		{// if we have a seconds till autoclosure set
            time = Time.time;
			counterText.gameObject.SetActive(true);// turn on the counter text gui
		}

        // setup the button navigation (single or double button)
        if (rightButtonText.Length > 0)
        {
            InitDoubleBtn();
        }
        else
        {
            InitSingleBtn();
        }
	}

    private void InitSingleBtn()
    {
        CanBeClosedWithEsc = false;
        largeButton.gameObject.GetComponentInChildren<Text>().text = singleButtonText;

        largeButton.onClick.RemoveAllListeners();
        // OnBack is added before the caller's action, so the window closes first and the action
        // runs after it.
        largeButton.onClick.AddListener(OnBack);

        if( buttonClickAction != null )
            largeButton.onClick.AddListener(buttonClickAction);

        text.text = this.message;
        smallButtonL.gameObject.SetActive(false);
        smallButtonR.gameObject.SetActive(false);
        largeButton.gameObject.SetActive(true);

        SetHighlightedGameObject(menuRoot, largeButton.gameObject);
    }

    private void InitDoubleBtn()
    {
        CanBeClosedWithEsc = false;
        smallButtonL.gameObject.GetComponentInChildren<Text>().text = leftButtonText;

        smallButtonL.onClick.RemoveAllListeners();
        smallButtonL.onClick.AddListener(OnBack);
        
        if( buttonClickActionLeft != null )
            smallButtonL.onClick.AddListener(buttonClickActionLeft);

        smallButtonR.gameObject.GetComponentInChildren<Text>().text = rightButtonText;

        smallButtonR.onClick.RemoveAllListeners();
        smallButtonR.onClick.AddListener(OnBack);
        
        if( buttonClickActionRight != null )
            smallButtonR.onClick.AddListener(buttonClickActionRight);

        text.text = this.message;
        smallButtonL.gameObject.SetActive(true);
        smallButtonR.gameObject.SetActive(true);
        largeButton.gameObject.SetActive(false);

        // The right button gets initial focus, and its action is the same one the countdown runs
        // on timeout.
        SetHighlightedGameObject(menuRoot, smallButtonR.gameObject);
    }

    public override void Close()
    {
        base.Close();

        largeButton.onClick.RemoveAllListeners();
        smallButtonL.onClick.RemoveAllListeners();
        smallButtonR.onClick.RemoveAllListeners();

        // Every message window shares this menu root, so buttons hidden by one layout are
        // reactivated to leave it in its default state.
        largeButton.gameObject.SetActive(true);
        smallButtonL.gameObject.SetActive(true);
        smallButtonR.gameObject.SetActive(true);

        UIManager.Instance.ActivateMenu("MessageWindow",false);

        // Set selectable button highlight
        GameObject obj = lastSelectedButton;
        if(obj == null)
        {
            // With nothing selected beforehand, focus goes to whichever button FindObjectsOfType
            // returns first, if any exists.
            Button[] buttonList = UnityEngine.Object.FindObjectsOfType<Button>();
            if(buttonList.Length > 0)
            {
                obj = buttonList[0].gameObject;
            }
        }
        if(obj != null)
        {
            SetHighlightedGameObject(menuRoot, obj);
        }     

        // I don't really like this, but easier than cleaning up all the instances where I where created from.
        if (WindowManager.Instance.secondaryWindow == this )
        {
            // Clears whichever WindowManager slot holds this instance, so the manager stops
            // referring to a closed window.
            WindowManager.Instance.CloseSecondaryWindow();
        }
        if (WindowManager.Instance.messageWindow == this )
        {
            WindowManager.Instance.CloseMessageWindow();
        }
    }
    protected override void OnBack()
    {
        Close();
    }

    public override void Update()
    {
        base.Update();
        // The true argument includes inactive children, so the labels are written even while a
        // small button is hidden.
        smallButtonL.gameObject.GetComponentInChildren<Text>(true).text = leftButtonText;
        smallButtonR.gameObject.GetComponentInChildren<Text>(true).text = rightButtonText;

        if (secondsTillClosure != 0.0f && Visible)
        {
            DateTime timeOfDay = DateTime.Now;
            if (!_timerStarted)
            {
                _startTime = (float)timeOfDay.TimeOfDay.TotalSeconds;
            }
                
            _timerStarted = true;

            // Elapsed seconds since the first visible frame. For example, with secondsTillClosure
            // 5 and 1.2 s elapsed, the counter shows CeilToInt(3.8) = 4.
            time = (float)timeOfDay.TimeOfDay.TotalSeconds - _startTime;

            counterText.text = Mathf.CeilToInt(secondsTillClosure - time).ToString();
            if (time >= secondsTillClosure)
            {
                // On timeout the window closes and then runs the right action, as if the right
                // button had been pressed.
                Close();
                if (buttonClickActionRight != null)
                    buttonClickActionRight.Invoke();
            }
        }

        if (Input.GetKeyDown(KeyCode.Escape) && CanBeClosedWithEsc)
        {
            Close();
        }
    }
}
