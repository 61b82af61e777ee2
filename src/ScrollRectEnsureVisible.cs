using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Needs a ScrollRect on the same object; Awake reads its content rect once, so content must be
/// assigned before Awake.
/// </summary>
[RequireComponent(typeof(ScrollRect))]
public class ScrollRectEnsureVisible : MonoBehaviour
{
    private ScrollRect m_ScrollRect; // Reference to Scroll Rect component
    private RectTransform m_RectTransform; // Our rect transform
    private RectTransform m_ContentRectTransform; // Our rects' content
    private RectTransform m_SelectedRectTransform; // The current selection's rect
    
    private void Awake()
    {
        m_ScrollRect = GetComponent<ScrollRect>();
        m_RectTransform = GetComponent<RectTransform>();
        m_ContentRectTransform = m_ScrollRect.content;
    }
    
    /// <summary>
    /// Runs every frame and does nothing unless the EventSystem's selection is a direct child of
    /// the content.
    /// </summary>
    private void Update()
    {
        UpdateScrollToSelected();
    }
    
    /// <summary>
    /// Bring scroll rect to show selected element
    /// </summary>
    private void UpdateScrollToSelected()
    {
        //Get the selected game object
        GameObject selectedGameObject = EventSystem.current.currentSelectedGameObject;
        //Exit if invalid
        if (selectedGameObject == null)
            return;
        
        //Ensure that the selected object belongs to the UI we're scrolling
        if (selectedGameObject.transform.parent != m_ContentRectTransform.transform)
            return;
        
        //Cache the game object's rect transform
        m_SelectedRectTransform = selectedGameObject.GetComponent<RectTransform>();
        
        //Offset of the selected item, measured to its vertical centre
        Vector3 ownPosition = m_RectTransform.localPosition;
        // Only direct children of the content are handled, so their localPosition is in content
        // space.
        Vector3 selectedPosition = m_SelectedRectTransform.localPosition;
        Vector3 itemPosition = new Vector3(
            ownPosition.x - selectedPosition.x,
            ownPosition.y - selectedPosition.y + m_SelectedRectTransform.rect.height / 2f,
            ownPosition.z - selectedPosition.z);
        
        //If it's part of a dropdown, disregard half the selection's height
        if (m_ScrollRect.transform.parent.GetComponent<Dropdown>())
            itemPosition -= new Vector3(0, m_SelectedRectTransform.rect.height / 2f, 0);
        
        //Scrollable height: content height minus the height of the scroll rect itself
        float contentHeight = m_ContentRectTransform.rect.height - m_RectTransform.rect.height;
        
        //Nothing to scroll when the content fits inside the view
        if (contentHeight <= 0f)
            return;
        
        //How far down the content this item is
        float itemDistance = m_ContentRectTransform.rect.height - itemPosition.y;
        
        //Current scroll offset
        float scrollPosition = m_ScrollRect.normalizedPosition.y * contentHeight;
        
        //Top and bottom of the visible area, offset by the current scroll position
        float viewableTop = scrollPosition + m_RectTransform.rect.height;
        // The bottom edge is padded by one item height, so an item counts as visible only while it
        // fully clears the bottom.
        float viewableBottom = scrollPosition + m_SelectedRectTransform.rect.height;
        
        // Distances are measured from the content top, in the same units as scrollPosition times
        // the scrollable height.
        if (itemDistance > viewableTop)
        {
            //Selection is above our viewable area
            float upperDiff = itemDistance - viewableTop;
            // Example: with a scroll of 100, a view top of 300 and the item at 340, the new offset
            // is 140, divided by the scrollable height.
            float move = scrollPosition + upperDiff;
            // contentHeight is positive here, since content no taller than the view returns
            // earlier.
            float newmove = move / contentHeight;
            
            //Set the scroll position
            m_ScrollRect.normalizedPosition = new Vector2(0, newmove);
        }
        else if (itemDistance < viewableBottom)
        {
            //Selection is below our viewable area
            float lowerDiff = itemDistance - viewableBottom;
            // lowerDiff is negative here, so the scroll offset shrinks toward the item.
            float move = scrollPosition + lowerDiff;
            float newmove = move / contentHeight;
            
            //Set the scroll position
            m_ScrollRect.normalizedPosition = new Vector2(0, newmove);
        }
    }
}
