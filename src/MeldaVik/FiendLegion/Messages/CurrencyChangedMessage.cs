/*
 * Message carrying a currency type and a value for it, marked CanBroadcast as soon as it is
 * constructed.
 */
using MeldaVik.MessagingSystem;
using MeldaVik.FiendLegion.Items;

namespace MeldaVik.FiendLegion.Messages
{
    public class CurrencyChangedMessage : Message
    {
        public CurrencyType CurrencyType;
        public uint Value;

        public CurrencyChangedMessage(CurrencyType currencyType, uint value)
        {
            CurrencyType = currencyType;
            Value = value;
            CanBroadcast = true;
        }
    }
}
