/*
 * Forwards a drag that starts mostly sideways on a product item to the parent ScrollRect, so the
 * outer list scrolls horizontally while other drags stay with the item. The choice made at drag
 * start holds for the whole gesture.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// 产品条目上的横向拖动交给父级 ScrollRect
/// </summary>
public class ProductDrag : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public ScrollRect ParentScrollRect;
    private bool PassOn;

    public void OnBeginDrag(PointerEventData eventData)
    {
        // A tie, such as an equal first step in x and y, counts as horizontal.
        PassOn = ParentScrollRect != null && Mathf.Abs(eventData.delta.x) >= Mathf.Abs(eventData.delta.y);
        if (PassOn)
        {
            ParentScrollRect.OnBeginDrag(eventData);
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (PassOn)
        {
            ParentScrollRect.OnDrag(eventData);
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (PassOn)
        {
            ParentScrollRect.OnEndDrag(eventData);
        }
        PassOn = false;
    }
}
