/*
 * Moves a hand cursor image next to whichever UI Selectable the event system currently has
 * selected. Awake keeps the first console as the static Instance and destroys any later one, and
 * Start makes this object the hand and hangs it under the "HandPlaceHolder" menu root. Each frame
 * Update compares the event system's selection with the object the hand last moved to, and on a
 * change PutHandCursorCorrect starts the UpdateHandPos coroutine, which waits for the end of the
 * frame before measuring the target. DisableHand sets the visibility flag that UpdateHandPos
 * applies again after every move.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections;

public class HandSelectionConsole : MonoBehaviour 
{
    public static HandSelectionConsole Instance;

    public static GameObject HandImage;
    private static RectTransform _handRectTransform;
    private GameObject _selectedObject;
    private GameObject _root;
    private bool _showState;
    private Selectable _handValue;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;

        }
        else if (Instance != this)
        {
            // A later console destroys its own object, so only the first one drives the shared
            // static hand image.
            Destroy(gameObject);
            return;
        }        
    }

    public void Start()
    {
        HandImage = gameObject;
        _root = UIManager.Instance.ActivateMenu("HandPlaceHolder", true);
        HandImage.transform.SetParent(_root.transform);
    }

    public void Update()
    {
        //This does not work unless one check on 'Send Navigation Event'.
        if (EventSystem.current.currentSelectedGameObject != null)
        {
            // _selectedObject is set inside UpdateHandPos, so a selection the hand already sits on
            // starts no new move.
            if (_selectedObject != EventSystem.current.currentSelectedGameObject)
            {
                var eventObject = EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>();

                if (eventObject != null)
                {
                    PutHandCursorCorrect(eventObject);
                }
            }
        }
    }

    /// <summary>
    /// puts the correct cursor anchored on the right position, following current reference EventObject.
    /// </summary>
    /// <param name="selectedObject">SelectedObject -> Sent from everywhere that has a button</param>
    public void PutHandCursorCorrect(Selectable selectedObject)    
    {
        _handValue = selectedObject;

        if (gameObject.activeSelf && selectedObject != null)
        {
            // Unity cannot start a coroutine on an inactive object, which is why activeSelf is
            // checked first.
            StartCoroutine("UpdateHandPos");
        }

    }

    public IEnumerator UpdateHandPos()
    {
        //we have to let it used the fresh data of which object is selected so it changes the localposition over a full width.
        yield return new WaitForEndOfFrame();
        Selectable selectionObject = _handValue;
        if (HandImage != null)
        {
            _handRectTransform = HandImage.GetComponent<RectTransform>();
            // The selection read at the end of the frame wins over the one passed in, so the hand
            // follows the newest selection made during that frame.
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != null)
            {
                var newObject = EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>();
                if (newObject != null)
                {
                    selectionObject = newObject;
                }
            }

            if (selectionObject == null)
                yield break;

            RectTransform rectTarget = selectionObject.GetComponent<RectTransform>();

            _selectedObject = selectionObject.gameObject;
            // Objects inside a dropdown that are not the dropdown itself get a further 0.1 second
            // wait before being measured.
            if (!_selectedObject.GetComponent<UIDropdownBehaviour>() && _selectedObject.GetComponentInParent<UIDropdownBehaviour>())
                yield return new WaitForSeconds(0.1f);
            
            if (rectTarget)
            {
                HandImage.transform.SetParent(selectionObject.transform);
                HandImage.transform.SetAsLastSibling();

                // Parenting to the target first makes anchoredPosition relative to it: for a
                // target 100 wide the hand sits at x = 100/2 - 100/5 = 30, y = 0. Reparenting to
                // _root with SetParent's default keeps that world position.
                _handRectTransform.anchoredPosition = new Vector2(rectTarget.GetWidth() / 2 - rectTarget.GetWidth() / 5, 0);
                _handRectTransform.transform.SetParent(_root.transform);
                // Visibility comes from _showState as last set by DisableHand, so a move never
                // shows a hand that was hidden.
                HandImage.gameObject.SetActive(_showState);
            }
        }
    }

    public void DisableHand(bool active)
    {
        //this is just a check in case the reference was destroyed
        if (HandImage != null)
        {
            // The hand is shown only when asked for and something is or was selected; otherwise it
            // is hidden, and that hidden state is kept for later moves.
            if (active && (_selectedObject != null || EventSystem.current.currentSelectedGameObject != null))
            {
                HandImage.SetActive(true);
                _showState = true;
            }
            else
            {
                HandImage.SetActive(false);
                _showState = false;
            }
        }
    }
}
