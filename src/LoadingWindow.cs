/*
 * Shows a full-screen loading menu with a spinning image and, when asked, one random localized
 * fact. It sets the static IsShowingLoadingScreen flag while open. The constructor opens the
 * window at once and hides the cursor. Close shows the cursor again and deactivates the menu. Each
 * Update spins the image, and once 90 seconds have passed since Open it logs an error and either
 * leaves the current network room or switches back to the main menu.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LoadingWindow : UIWindow
{
    private GameObject menuRoot;
    private Image animationImage;

    /// <summary>
    /// Seconds after Open, measured on Time.time against _startLoadingTime, before Update treats
    /// loading as timed out.
    /// </summary>
    private const float MAX_LOADING_TIME = 90.0f;
    private float _startLoadingTime;
    private bool _showFacts;
    public static bool IsShowingLoadingScreen = false;

    private TMPro.TextMeshProUGUI _factsText;

    private List<string> _dinoFacts = new List<string>();
    /// <summary>
    /// Number of localized fact keys tried in Open, from DINO_FACT1 up to DINO_FACT50.
    /// </summary>
    private int _dineFactsAmoount = 50;

    public LoadingWindow(bool showFacts)
    {
        _showFacts = showFacts;
        ShowHand = false;
        CanBeClosedWithEsc = false;
        // Open runs inside the constructor, so _showFacts must already be set when it reads it.
        Open();
        Cursor.visible = false;
    }

    public override void Open()
    {
        base.Open();

        menuRoot = UIManager.Instance.ActivateMenu("LoadingWindow");
        IsShowingLoadingScreen = true;
        _startLoadingTime = Time.time;

        animationImage = UIManager.Instance.FindImage(menuRoot.transform, "AnimationImage");

        _factsText = UIManager.Instance.FindTextMeshProUGUI(menuRoot.transform, "LoadingScreenFacts");

        if (!_showFacts)
        {
            _factsText.gameObject.SetActive(false);
        }
        else
        {
            if (_dinoFacts != null)
            {
                // The loop starts at 1 and runs to the amount inclusive, so with 50 it looks up
                // DINO_FACT1 through DINO_FACT50.
                for (int i = 1; i < _dineFactsAmoount + 1; i++)
                {
                    string loca = Language.Get("DINO_FACT" + i,"NoTranslation");
                    if (loca != string.Empty)
                    {
                        _dinoFacts.Add(loca);
                    }
                }
            }

            if (_factsText != null && _dinoFacts.Count > 0)
            {
                // The integer Random.Range excludes its maximum, so the index falls in 0..Count-1.
                _factsText.text = _dinoFacts[Random.Range(0 , _dinoFacts.Count)];
            }
        }
    }

    public override void Close()
    {
        base.Close();

        Cursor.visible = true;

        _startLoadingTime = 0.0f;

        // The facts text lives on the shared menu object, so it is re-enabled here and a later
        // window that shows facts does not find it still hidden.
        _factsText.gameObject.SetActive(true);
        UIManager.Instance.ActivateMenu("LoadingWindow", false);
        IsShowingLoadingScreen = false;
    }

    public override void Update()
    {
        base.Update();

        // Turns 500 degrees per second about -Z. It uses unscaled time, so it keeps turning when
        // Time.timeScale is zero.
        animationImage.rectTransform.Rotate(-(new Vector3(0, 0, 1) * Time.unscaledDeltaTime * 500f));

        //Time out the loading window
        if (_startLoadingTime + MAX_LOADING_TIME < Time.time)
        {
            Debug.LogError("The loading window timed out, this loading time was too long");

            // Inside a room, leaving is handed to the room manager; outside one, the game state
            // and window return straight to the main menu.
            if (WarpartyPUNRoomManager.InRoom)
            {
                WarpartyPUNRoomManager.LeaveRoom();
            }
            else
            {
                GameState.ChangeGameState(new MainMenuGameState());
                WindowManager.Instance.OpenWindow(new MainMenuWindow());
            }
        }
    }
};
