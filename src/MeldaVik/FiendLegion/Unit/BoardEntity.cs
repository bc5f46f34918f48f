/*
 * Gives board units empty virtual handlers for Unity EventSystem click, press, release, enter and
 * exit events, so a subclass overrides only the events it needs. The events reach an object only
 * when the scene has an EventSystem and a raycaster that hits it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace MeldaVik.FiendLegion.Unit
{
    /// <summary>
    /// Base for clickable units; derived classes override the pointer handlers.
    /// </summary>
    public class BoardEntity : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
    {
        #region - PUBLIC
        #region - methods
        public virtual void OnPointerClick(PointerEventData eventData) { }
        public virtual void OnPointerDown(PointerEventData eventData) { }
        public virtual void OnPointerUp(PointerEventData eventData) { }
        public virtual void OnPointerEnter(PointerEventData eventData) { }
        public virtual void OnPointerExit(PointerEventData eventData) { }
		#endregion //methods
        #endregion //public
    }
}
