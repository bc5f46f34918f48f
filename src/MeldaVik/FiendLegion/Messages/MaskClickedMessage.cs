/*
 * Message that holds the PointerEventData of a pointer click on a mask.
 */
using UnityEngine.EventSystems;
using MeldaVik.MessagingSystem;

namespace MeldaVik.FiendLegion.Messages
{
    public class MaskClickedMessage : Message
    {
        public PointerEventData EventData;

        public MaskClickedMessage(PointerEventData eventData)
        {
            EventData = eventData;
        }
    }
}
