/*
 * Tells whether a message belongs to a connection or not.
 */
namespace Bismuth.Framework.Net
{
    public enum NetworkMessageType
    {
        Unconnected,
        Connected,
    }
}
