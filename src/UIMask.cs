/*
 * Forwards each pointer click on this object to MessageManager as a broadcastable
 * MaskClickedMessage carrying the event data.
 */
using MeldaVik.FiendLegion.Messages;
using UnityEngine;
using UnityEngine.EventSystems;
using MessageManager = MeldaVik.MessagingSystem.MessageManager;

public class UIMask : MonoBehaviour, IPointerClickHandler
{
    public void OnPointerClick(PointerEventData eventData)
    {
        MessageManager.AddMessage(new MaskClickedMessage(eventData) { CanBroadcast = true });
    }
}
