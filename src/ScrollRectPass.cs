/*
 * Sits on a shop button and forwards every begin, drag and end event to a ScrollRect, so a list
 * can be scrolled by dragging on its buttons. Once the pointer has moved MIN_DRAG_DTSANCE from
 * where the drag began, the button is made non-interactable so the drag is not taken as a press.
 * When the drag ends, the button is restored only in the cases checked there.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ScrollRectPass : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public string m_productID = string.Empty;
    public ScrollRect m_scrollRect;
    public UIButton m_sourceButtonButton;

    private bool m_isDragging;
    private Vector2 m_startPos;
    private const float MIN_DRAG_DTSANCE = 10.0f;

    private void Awake()
    {
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        m_startPos = eventData.position;
        m_scrollRect.OnBeginDrag(eventData);
    }

    public void OnDrag(PointerEventData eventData)
    {
        // The distance is measured in screen pixels from the drag's start, so the limit of 10
        // means 10 pixels.
        float distance = Vector2.Distance(m_startPos, eventData.position);
        if(distance >= MIN_DRAG_DTSANCE)
        {
            if(!m_isDragging)
            {
                m_isDragging = true;
                m_sourceButtonButton.interactable = false;
            }
        }
        m_scrollRect.OnDrag(eventData);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if(m_isDragging)
        {
            m_isDragging = false;
            // Restores the button for a product not yet owned, other than "customCharacters", or
            // for "customCharacters" when its bundle reward can still be applied; an owned product
            // stays non-interactable.
            if(!Game.Inventory.IsItemOwned(m_productID) && m_productID != "customCharacters")
            {
                m_sourceButtonButton.SetButtonUnpressed();
                m_sourceButtonButton.interactable = true;
            }
            else if(m_productID == "customCharacters" && Game.Offers.GetKongMeBundle().CanRewardBeApplied())
            {
                m_sourceButtonButton.SetButtonUnpressed();
                m_sourceButtonButton.interactable = true;
            }
        }
        m_scrollRect.OnEndDrag(eventData);
    }
}
