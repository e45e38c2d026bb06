/*
 * Whether a network connection is currently connected or disconnected.
 */
namespace Bismuth.Framework.Net
{
    public enum NetworkConnectionStatus
    {
        Connected,
        Disconnected,
    }
}
