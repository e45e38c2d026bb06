/*
 * Send guarantees: unreliable, reliable, or reliable and in order.
 */
namespace Bismuth.Framework.Net
{
    public enum NetworkDeliveryMode
    {
        Unreliable,
        Reliable,
        ReliableOrdered
    }
}
