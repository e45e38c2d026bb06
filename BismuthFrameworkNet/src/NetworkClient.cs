using System.Net;

namespace Bismuth.Framework.Net
{
    public class NetworkClient : NetworkPeer
    {
        /// <summary>
        /// Binds to the port on every local address; 0 lets the system pick one.
        /// </summary>
        public NetworkClient(string appName, int port)
            : base(appName)
        {
            Socket.Bind(new IPEndPoint(IPAddress.Any, port));
        }
    }
}
