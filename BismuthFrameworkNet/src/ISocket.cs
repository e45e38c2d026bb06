/*
 * Abstracts a datagram socket, so callers can check for readable data, bind, receive with the
 * sender's endpoint, send unicast or broadcast, and close.
 */
using System.Net;
using System.Net.Sockets;

namespace Bismuth.Framework.Net
{
    public interface ISocket
    {
        #region Properties

        int Available { get; }

        #endregion

        #region Methods

        bool Poll();
        void Bind(EndPoint localEP);
        /// <summary>
        /// Returns the number of bytes read; remoteEP is passed by reference so it can report the
        /// sender.
        /// </summary>
        int ReceiveFrom(byte[] buffer, ref EndPoint remoteEP);
        void SendTo(byte[] buffer, int size, EndPoint remoteEP);
        void Broadcast(byte[] buffer, int size, EndPoint remoteEP);
        void Close();

        #endregion
    }
}
