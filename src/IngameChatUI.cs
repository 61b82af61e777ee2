/*
 * Shows chat lines in a panel, keeps them newest first in a list capped at ten, and fades each
 * line out after its delay while the chat is closed. AddNewLine instantiates a line from the
 * prefab, trims the oldest entries and can play an incoming message sound. Update registers that
 * sound with the effect sound manager when it is missing and advances the fade of every cached
 * line. ShowMessages puts all lines back to full opacity and pauses fading until HideMessages.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class IngameChatUI : MonoBehaviour {

    [SerializeField]
    GameObject LinePrefabClient;
    [SerializeField]
    Transform ChatPanel;

    List<IngameChatMessage> cacheMessages = new List<IngameChatMessage>();

    /// <summary>
    /// Upper bound on cached lines; AddNewLine destroys any line beyond it.
    /// </summary>
    int _messagesToHold = 10;

    bool _chatOpen = false;
    public AudioClip[] MessageSounds;
    bool _addedSounds = false;
    public void AddNewLine(string text, float timeTillFadout, float fadeoutTime, float fadeOutSpeed, bool makeSound)
    {
        if (LinePrefabClient == null)
        {
            // Without a prefab the line is dropped silently, sound included.
            return;
        }
        GameObject Go = Instantiate(LinePrefabClient);
        Go.GetComponentInChildren<Text>().text = text;
        Go.GetComponentInChildren<Text>().color = Color.white;
        Go.GetComponent<LayoutElement>().CalculateLayoutInputVertical();
        Go.GetComponent<LayoutElement>().CalculateLayoutInputHorizontal();
        Go.transform.SetParent(ChatPanel, false);

        // Index 0 holds the newest line, so the oldest lines sit at the end, where the trim loop
        // below removes them.
        cacheMessages.Insert(0, new IngameChatMessage(Go, Go.GetComponentInChildren<Text>(), timeTillFadout, fadeoutTime, fadeOutSpeed));
        
        // The loop walks back from the end so RemoveAt never shifts entries still to be visited:
        // with 11 lines only index 10, the oldest, is destroyed and removed.
        for (int i = cacheMessages.Count - 1; i >= _messagesToHold; i--)
        {
            if (cacheMessages[i].MessageObject != null)
            {
                Destroy(cacheMessages[i].MessageObject);
            }             
            cacheMessages.RemoveAt(i);   
        }

        // The sound plays once the local player exists, as the sounds are registered only then
        // (Update).
        if (makeSound && LevelGameState.Instance != null && WarpartyPlayer.Local != null)
        {
            EffectSoundManager.PlaySound(UnitEntityType.ET_None, BuildingEntityType.ET_None, SoundDataCollection.SoundType.ST_IncomingMessage, DinoType.DT_None, PowerType.PT_None, FactionType.FT_None);
        }


       
    }

    public void RemoveAllLines()
    {
       
       for (int i = cacheMessages.Count - 1; i >= 0; i--)
       {
           if (cacheMessages[i].MessageObject != null)
           {
               Destroy(cacheMessages[i].MessageObject);
           }
       }
       cacheMessages.Clear();
    }

    void Update()
    {
        // Registered again whenever the effect sound manager lacks it: the one present when the
        // local player appears can go with the scene the level load replaces.
        if (LevelGameState.Instance != null && WarpartyPlayer.Local != null && !EffectSoundManager.HasSoundData(UnitEntityType.ET_None, BuildingEntityType.ET_None, SoundDataCollection.SoundType.ST_IncomingMessage, DinoType.DT_None, PowerType.PT_None, FactionType.FT_None))
        {
            EffectSoundManager.AddSoundData(MessageSounds, UnitEntityType.ET_None, BuildingEntityType.ET_None, SoundDataCollection.SoundType.ST_IncomingMessage, DinoType.DT_None, PowerType.PT_None, FactionType.FT_None, 1, 0.2f);
            _addedSounds = true;
        }
        // Timers advance only while the chat is closed, so opening it freezes every fade.
        for (int i = cacheMessages.Count - 1; i >= 0; i--)
        {
            IngameChatMessage go = cacheMessages[i];
            if (!_chatOpen)
            {
                go.Timer += Time.deltaTime;
               
                if (go.Timer > go.TimeTillFadeout)
                {
                    // continue fade out
                    // set visibility.
                    if (go.TextObject != null)
                    {
                        var color = go.TextObject.color;
                        // Alpha is written before the decrement, so the text lags one frame behind
                        // MessageVisibility. With FadeOutTime 5, visibility falls by a fifth per
                        // second and reaches 0 five seconds after TimeTillFadeout.
                        go.TextObject.color = new Color(color.r, color.g, color.b, go.MessageVisibility);
                    }
                    go.MessageVisibility -= Time.deltaTime / go.FadeOutTime;

                }
            }
        }

    }

    public void ShowMessages()
    {
        _chatOpen = true;

        // AddNewLine keeps the cache at _messagesToHold lines or fewer, so this is clamped to 0
        // and every cached line is reset.
        var lowestContained = cacheMessages.Count - _messagesToHold;
        if (lowestContained < 0)
        {
            lowestContained = 0;
        }

        for (int i = cacheMessages.Count - 1; i >= lowestContained; i--)
        {
            IngameChatMessage go = cacheMessages[i];
            // Reset visibility
            go.MessageVisibility = 1.0f;
            if (go.TextObject != null)
            {
                var color = go.TextObject.color;
                go.TextObject.color = new Color(color.r, color.g, color.b, go.MessageVisibility);
            }
        }

    }

    public void HideMessages()
    {
        _chatOpen = false;
    }

    /// <summary>
    /// Per-line record of the spawned object, its Text, its fade timing and its current visibility.
    /// </summary>
    private class IngameChatMessage
    {

        public GameObject MessageObject;
        public Text TextObject;
        public float Timer = 0;
        public float TimeTillFadeout = 5;
        public float FadeOutTime = 5;
        public float FadeOutSpeed = 1;
        public float MessageVisibility = 1;

        public IngameChatMessage(GameObject messageObject, Text textObj, float timeTillFadout, float fadeoutTime, float fadeOutSpeed)
        {
           this.MessageObject = messageObject;
           this.TextObject = textObj;
           this.TimeTillFadeout = timeTillFadout;
           this.FadeOutTime = fadeoutTime;
           this.FadeOutSpeed = fadeOutSpeed;
           

        }

    }

}
