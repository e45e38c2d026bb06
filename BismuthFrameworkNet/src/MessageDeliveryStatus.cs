/*
 * Delivery states for a message: none, pending, received, or lost.
 */
namespace Bismuth.Framework.Net
{
    public enum MessageDeliveryStatus
    {
        None,
        Pending,
        Received,
        Lost
    }
}
