/*
 * Two message priority levels: Normal as zero, High as one.
 */
namespace MeldaVik.MessagingSystem
{
    public enum MessagePriority
    {
        Normal = 0,
        High = 1,
    }
}
