/*
 * Transitional game state placed between two others: it exits the previous state on entry, sets
 * Time.timeScale to 0 at construction, and steps a small state machine one stage per Update. On
 * the last stage it forwards any level-loaded notification it recorded to the next state. Leaving
 * it destroys the loading texture one frame later through a coroutine started on the master
 * object.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadingGameState : GameState
{
    /// <summary>
    /// Stages run in declaration order after construction; Update advances at most one per call.
    /// </summary>
    private enum State
    {
        INITIAL,
        WAITING_TO_ENTER_NEXT_STATE,
        LOADING_EMPTY_SCENE,
        WAITING_FOR_ASYNC_OPERATION,
        DONE
    }

    private GameObject loadingTexture;
    private GameState nextGameState;
    private GameState previousGameState;
    private int enterFrameCount;
    private bool levelWasLoaded;
    private int loadedLevel;
    private State state;

    public LoadingGameState(GameState previousGameState, GameState nextGameState)
    {
        this.previousGameState = previousGameState;
        this.nextGameState = nextGameState;
        ChangeState(State.WAITING_TO_ENTER_NEXT_STATE);
    }

    public override AsyncOperation OnStateEnter()
    {
        // The entry frame is recorded so Update waits until a later frame before leaving the first
        // stage.
        enterFrameCount = Time.frameCount;
        if (previousGameState != null)
        {
            previousGameState.OnStateExit();
        }
        return null;
    }

    /// <summary>
    /// Only the latest notification is kept; it is passed on when the machine reaches DONE.
    /// </summary>
    public override void OnLevelWasLoaded(int level)
    {
        levelWasLoaded = true;
        loadedLevel = level;
    }

    /// <summary>
    /// From entry: wait for a later frame, move on one update after that, then on the next update
    /// forward any recorded load and finish; a load reported after DONE is not forwarded.
    /// </summary>
    public override void Update()
    {
        if (state == State.WAITING_TO_ENTER_NEXT_STATE)
        {
            if (enterFrameCount != Time.frameCount)
            {
                ChangeState(State.LOADING_EMPTY_SCENE);
            }
        }
        else if (state == State.LOADING_EMPTY_SCENE)
        {
            ChangeState(State.WAITING_FOR_ASYNC_OPERATION);
        }
        else if (state == State.WAITING_FOR_ASYNC_OPERATION)
        {
            if (levelWasLoaded)
            {
                nextGameState.OnLevelWasLoaded(loadedLevel);
            }
            ChangeState(State.DONE);
        }
    }

    /// <summary>
    /// Waits one frame before destroying, so the texture stays up for the frame in which the state
    /// is left.
    /// </summary>
    public IEnumerator DelayedDestroyLoadingTexture()
    {
        yield return null;
        DestroyLoadingTexture();
    }

    private void DestroyLoadingTexture()
    {
        GameObject.DestroyImmediate(loadingTexture);
        loadingTexture = null;
    }

    public override void OnStateExit()
    {
        GameState.master.StartCoroutine(DelayedDestroyLoadingTexture());
    }

    private void ChangeState(State newState)
    {
        if (newState == State.LOADING_EMPTY_SCENE)
        {
        }
        else if (newState == State.WAITING_TO_ENTER_NEXT_STATE)
        {
            Time.timeScale = 0.0f; // make sure the game stays paused while switch states and loading a new level
        }
        else if (newState == State.DONE)
        {
        }
        state = newState;
    }
}
