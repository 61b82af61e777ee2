/*
 * Shows the local user's Steam friends as rows under a scroll view, and hides itself when the back
 * button is pressed. Start wires the back and refresh buttons, then calls Toggle(true). Toggle
 * resets each existing row's button, activates the object and starts UpdateFriendList. That
 * coroutine waits refreshRate seconds and fetches friends from SteamConnect. It instantiates the
 * SteamFriend prefab only for friend IDs not already in FriendListItems, so rows are only ever
 * added. Refresh runs the same coroutine again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FriendlistUI : MonoBehaviour
{
    public GameObject SteamFriend;
    Transform _uiParent;
    ScrollRect _scrollRect;
    Button _backButton;
    Button _refreshButton;

    float refreshRate = 0.3f;
    /// <summary>
    /// Rows created so far; UpdateFriendList compares each fetched friendID with these so a friend
    /// never gets a second row.
    /// </summary>
    List<SteamFriendListItem> FriendListItems = new List<SteamFriendListItem>();

    // Start is called before the first frame update
    void Start()
    {
        // The parent of the first child is this object's own transform, so the widgets are
        // searched under this object; it needs at least one child.
        _uiParent = transform.GetChild(0).transform.parent;
        _scrollRect = UIManager.Instance.FindScrollRect(_uiParent.transform, "Scroll View");
        _backButton = UIManager.Instance.FindButton(_uiParent.transform, "BackButton");
        _refreshButton = UIManager.Instance.FindButton(_uiParent.transform, "RefreshButton");

        _backButton.onClick.AddListener(BackBtnPressed);
        _refreshButton.onClick.AddListener(RefreshBtnPressed);
        Toggle(true);
    }

    public void Toggle(bool toggle)
    {
        foreach(SteamFriendListItem item in FriendListItems)
        {
            item.ResetButtons();
        }

        gameObject.SetActive(toggle);
        // The coroutine starts only when showing, because StartCoroutine needs the object that was
        // just activated.
        if (toggle) StartCoroutine(UpdateFriendList());
    }

    IEnumerator UpdateFriendList()
    {
        yield return new WaitForSeconds(refreshRate);
        List<SteamConnect.SteamFriend> friends = new List<SteamConnect.SteamFriend>();
        SteamConnect.Instance.RequestSteamFriends(ref friends);

        foreach (SteamConnect.SteamFriend friend in friends)
        {
            bool skip = false;
            foreach (SteamFriendListItem item in FriendListItems)
            {
                if(item.Friend.friendID == friend.friendID)
                {
                    skip = true;
                    break;
                }
            }
            
            if(!skip)
            {
                ScrollRect rect = _scrollRect.GetComponent<ScrollRect>();
                if (rect != null)
                {
                    if (rect.content != null)
                    {
                        if (SteamFriend != null)
                        {
                            GameObject item = Instantiate(SteamFriend, rect.content);
                            if (item != null)
                            {
                                SteamFriendListItem comp = item.GetComponent<SteamFriendListItem>();
                                if (comp != null)
                                {
                                    comp.Friend = friend;
                                    FriendListItems.Add(comp);
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    void BackBtnPressed()
    {
        Toggle(false);
    }

    void RefreshBtnPressed()
    {
        StartCoroutine(UpdateFriendList());
    }
}
