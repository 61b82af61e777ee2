/*
 * Keeps an on-screen chat log by creating one line prefab per message under ChatPanel. A line can
 * be set to fade out. Once the count passes MaxMessages, the oldest line is trimmed. A sound
 * collection is built lazily on the first message and plays a random message clip when asked.
 * Clean destroys every cached line and drops the sound collection, so the next message builds it
 * again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LobbyChatUI : MonoBehaviour
{
    [SerializeField]
    GameObject LinePrefabClient;

    [SerializeField]
    Transform ChatPanel;

    SoundDataCollection _soundData;

    public AudioClip[] MessageSounds;

    /// <summary>
    /// Lines in the order they were added, so index 0 is always the oldest one still tracked.
    /// </summary>
    private List<GameObject> cacheMessages = new List<GameObject>();

    [HideInInspector]
    public int MaxMessages = 50;

    public void AddNewLine(string text, bool fade, bool makeSound, float time = 10.0f, float speed = 1.0f, bool isMyTeam = true)
    {
        GameObject _line_go = Instantiate(LinePrefabClient);
        _line_go.GetComponent<Text>().text = text;

        _line_go.GetComponent<LayoutElement>().CalculateLayoutInputVertical();
        _line_go.GetComponent<LayoutElement>().CalculateLayoutInputHorizontal();

        if (fade)
        {
            _line_go.GetComponent<ChatLine>().FadeOutAndDestroy(time, speed);
        }

        // Passing false keeps the prefab's local transform values instead of preserving its world
        // position under the panel.
        _line_go.transform.SetParent(ChatPanel, false);
        cacheMessages.Add(_line_go);

        // Runs after every add, so with MaxMessages 50 the 51st line removes the first and the
        // count returns to 50.
        CheckMessageLenght();

        if (_soundData == null)
        {
            // Built only once per Clean cycle, and limited to one clip playing at a time.
            _soundData = new SoundDataCollection(MessageSounds,
                                                 1,                                 // max #concurrent
                                                 UnitEntityType.ET_None,
                                                 BuildingEntityType.ET_None,
                                                 SoundDataCollection.SoundType.ST_IncomingMessage,
                                                 DinoType.DT_None,
                                                 PowerType.PT_None,
                                                 FactionType.FT_None,
                                                 0.2f);
        }

        if (makeSound)
        {
            // The clip plays at the effects volume from the saved settings.
            _soundData.PlayRandomSoundClip(SettingsSave.Instance.effectsVolume);
        }
    }

    private void CheckMessageLenght()
    {
        // Destroy earlier messages that exceed MaxMessages
        if (cacheMessages.Count > MaxMessages)
        {
            // A line destroyed elsewhere compares equal to null in Unity, so it is not destroyed
            // twice, but it is still removed from the list below.
            if (cacheMessages[0] != null)
            {
                Destroy(cacheMessages[0]);
            }

            cacheMessages.RemoveAt(0);
        }
    }

    public void Clean()
    {
        foreach (GameObject chatLine in cacheMessages)
        {
            Destroy(chatLine);
        }

        cacheMessages.Clear();

        // Dropping the collection makes the next AddNewLine rebuild it.
        _soundData = null;
    }
}
