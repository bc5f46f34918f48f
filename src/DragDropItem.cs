/*
 * Base for components that take drag, drop and click events from the Unity EventSystem. Every
 * handler is abstract, so subclasses must implement all five.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public abstract class DragDropItem : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IDropHandler,IPointerClickHandler, IEventSystemHandler {

	public abstract void OnBeginDrag (PointerEventData eventData);

	public abstract void OnDrag (PointerEventData eventData);

    public abstract void OnDrop(PointerEventData eventData);

	public abstract void OnEndDrag (PointerEventData eventData);

	public abstract void OnPointerClick(PointerEventData eventData);
}
