/*
 * Wraps the first Rewired player behind one lazily created shared instance and gates its button
 * and axis queries on a global flag. Each query returns false or 0 in three cases: Rewired is not
 * ready, no player was obtained, or AllowInput is false and the caller did not pass
 * ignoreAllowInput.
 */
using UnityEngine;
using Rewired;

public class InputController
{
    private static InputController _instance;
    public static InputController Instance {
        get {
            if (_instance == null)
                _instance = new InputController();
            return _instance;
        }
    }

    Player inputPlayer;
    /// <summary>
    /// Setting this false blocks input for every caller that does not pass ignoreAllowInput.
    /// </summary>
    public bool AllowInput = true;

    /// <summary>
    /// The player is looked up only here, once. If Rewired was not ready when Instance was first
    /// read, inputPlayer stays null and every query keeps returning its default.
    /// </summary>
    public InputController() {
        if (ReInput.isReady)
            inputPlayer = ReInput.players.GetPlayer(0);
    }

    public bool GetButtonDown(string action, bool ignoreAllowInput = false) {
        if(inputPlayer != null && ReInput.isReady)
            if(AllowInput || ignoreAllowInput)
                return inputPlayer.GetButtonDown(action);

        return false;
    }

    public bool GetButtonUp(string action, bool ignoreAllowInput = false) {
        if(inputPlayer != null && ReInput.isReady)
            if(AllowInput || ignoreAllowInput)
                return inputPlayer.GetButtonUp(action);

        return false;
    }

    public bool GetButton(string action, bool ignoreAllowInput = false) {
        if(inputPlayer != null && ReInput.isReady)
            if(AllowInput || ignoreAllowInput)
                return inputPlayer.GetButton(action);

        return false;
    }

    public float GetAxis(string action, bool ignoreAllowInput = false) {
        if(inputPlayer != null && ReInput.isReady)
            if(AllowInput || ignoreAllowInput)
                return inputPlayer.GetAxis(action);

        return 0;
    }

    public float GetAxisRaw(string action, bool ignoreAllowInput = false) {
        if(inputPlayer != null && ReInput.isReady)
            if(AllowInput || ignoreAllowInput)
                return inputPlayer.GetAxisRaw(action);

        return 0;
    }
}
