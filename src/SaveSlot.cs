/*
 * Drives one entry in the save/load list. Init fills the labels and wires the Button either to
 * save into the slot or to load from it, with a confirmation first for occupied slots. SaveFile
 * wraps SaveGame.SaveCurrentGameToSlot in the loading window and then raises OnGameSaved. When a
 * local human player is in a match, LoadFileFromSaveslot records the slot, ends the match and
 * leaves it. LoadGameOnSceneLoaded then loads that slot once the main menu scene arrives and
 * unsubscribes itself; otherwise the slot is loaded directly.
 */
using static Data;
using System.Collections;
using System.Collections.Generic;
using static SaveGame;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;

public class SaveSlot : MonoBehaviour
{
    /// <summary>
    /// Static so the chosen slot is still available in LoadGameOnSceneLoaded after the scene
    /// change.
    /// </summary>
    static uint lastSelectedSaveSlot;
    uint saveSlotID;
    Button button;
    public UnityAction OnGameSaved;
    public enum SaveSlotType
    {
        SAVE,
        LOAD
    }

    public Text NameText;
    public Text DateText;
    public Text NumberText;

    public void Init(uint slot, string filename, string lastWriteTime, bool empty, SaveSlotType type)
    {
        saveSlotID = slot;
        button = GetComponent<Button>();
        if (NameText)
        {
            NameText.text = filename;
        }

        if (DateText)
        {
            DateText.text = lastWriteTime;
        }

        if (NumberText)
        {
            // Slot numbers are zero-based, so the label shows slot + 1: slot 0 reads "1".
            NumberText.text = (slot + 1).ToString();
        }

        switch (type)
        {
            case SaveSlotType.SAVE:
                button.onClick.AddListener(() =>
                {

                    // Clicks are ignored while the loading window is up, so a second save cannot
                    // start during one already in progress.
                    if (WindowManager.Instance.IsLoadingWindowVisible)
                    {
                        return;
                    }
                    
                    // An occupied slot asks for confirmation before overwriting, while an empty
                    // slot saves at once.
                    if (empty == false)
                    {
                        WindowManager.Instance.OpenSecondaryWindow(new MessageWindow(Language.Get("OVERWRITE_FILE_CONFIRMATION"), Language.Get("YES_CONFIRM"), Language.Get("CANCEL_CONFIRM"),
                            () =>
                            {
                                LevelCoroutineHelper.BeginCoroutine(SaveFile());
                            }));
                    }
                    else
                    {
                        LevelCoroutineHelper.BeginCoroutine(SaveFile());
                    }
                    
                });
                break;
            case SaveSlotType.LOAD:
                // In load mode, empty slots get no listener, so clicking them does nothing.
                if (empty == false)
                {
                    button.onClick.AddListener(() =>
                    {
                        WindowManager.Instance.OpenSecondaryWindow(new MessageWindow(Language.Get("LOAD_FILE_CONFIRMATION"), Language.Get("YES_CONFIRM"), Language.Get("CANCEL_CONFIRM"),
                            () =>
                            {
                                // The loading-window check runs when the user confirms, not when
                                // the slot was clicked.
                                if (WindowManager.Instance.IsLoadingWindowVisible == false)
                                {
                                    LoadFileFromSaveslot(saveSlotID);
                                }
                            }));
                    });
                }

                break;
        }
    }

    public static void LoadFileFromSaveslot(uint slot)
    {
        lastSelectedSaveSlot = slot;

        // When a local player with a HumanPlayer component is present, the match must be ended
        // first and the load runs after the scene change.
        if ( WarpartyPlayer.Local != null && WarpartyPlayer.Local.GetComponent<HumanPlayer>() )
        {
            MainMenuWindow.keepLoadingWindowOnOpen = true;
            // Subscribes before LeaveGame so that the handler sees the scene load that follows.
            SceneManager.sceneLoaded += LoadGameOnSceneLoaded;
            WarpartyPlayer.Local.eCurrentVictoryState = WarpartyPlayer.VictoryState.VS_Disconnected;
            // Only on the server, every player on another team is set victorious and every player
            // on the local team is marked defeated.
            if (WarpartyNetworkBehaviour.isServer)
            {
                foreach (WarpartyPlayer wp in WarpartyPlayer.AllGamePlayers)
                {
                    if (wp.iTeamID != WarpartyPlayer.Local.iTeamID)
                    {
                        wp.SetVictorious();
                    }
                    else
                    {
                        wp.HasBeenDefeated(true);
                    }
                }
            }
            WarpartyPlayer.Local.LeaveGame();
        }
        else
        {
            LevelCoroutineHelper.BeginCoroutine(LoadGame.LoadDataFromSaveSlot(slot));
        }
            
    }

    private static void LoadGameOnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // The scene name is lowercased before the comparison, so its capitalization does not
        // matter. Loads of any other scene leave the handler subscribed.
        if (scene.name.ToLower() == "mainmenuscene")
        {
            LevelCoroutineHelper.BeginCoroutine(LoadGame.LoadDataFromSaveSlot(lastSelectedSaveSlot, 2.0f));
            SceneManager.sceneLoaded -= LoadGameOnSceneLoaded;
        }
        

    }

    IEnumerator SaveFile()
    {
        WindowManager.Instance.OpenLoadingWindow(false, false);
        // Waits for the save coroutine to finish before closing the loading window and notifying
        // listeners.
        yield return SaveGame.SaveCurrentGameToSlot(saveSlotID);
        WindowManager.Instance.CloseLoadingWindow(true);
        if (OnGameSaved != null )
        {
            OnGameSaved();
        }
    }
}
