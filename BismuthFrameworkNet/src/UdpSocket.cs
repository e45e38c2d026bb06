/*
 * Wraps a non-blocking IPv4 UDP socket behind ISocket. The constructor sets the send and receive
 * buffer sizes, turns blocking off, and then applies an I/O control whose failure is ignored. With
 * blocking off, ReceiveFrom throws instead of waiting when nothing is queued, so Poll and
 * Available let a caller check first.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace Bismuth.Framework.Net
{
    public class UdpSocket : ISocket
    {
        /// <summary>
        /// 131072 bytes (128 KiB), used for both the OS receive buffer and the OS send buffer.
        /// </summary>
        private const int _bufferSize = 131072;

        public UdpSocket()
        {
            Socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            
            Socket.ReceiveBufferSize = _bufferSize;
            Socket.SendBufferSize = _bufferSize;
            Socket.Blocking = false;
            Configure();
        }

        #region Properties

        public Socket Socket { get; private set; }

        private void Configure()
        {
            try
            {
                uint IOC_IN = 0x80000000;
                uint IOC_VENDOR = 0x18000000;
                uint SIO_UDP_CONNRESET = IOC_IN | IOC_VENDOR | 12;
                // The control code is the IOC_IN and IOC_VENDOR bits OR'd with 12, and the input
                // is a single byte converted from false (0). The empty catch drops any exception,
                // so the constructor does not fail here.
                Socket.IOControl((int)SIO_UDP_CONNRESET, new[] { Convert.ToByte(false) }, null);
            }
            catch
            {
            }
        }

        #endregion

        #region ISocket implementation

        #region Properties

        public int Available
        {
            get { return Socket.Available; }
        }

        #endregion

        #region Methods

        public bool Poll()
        {
            // Waits at most 1000 microseconds (1 ms) and returns true if a read would not block.
            return Socket.Poll(1000, SelectMode.SelectRead);
        }

        public void Bind(EndPoint localEP)
        {
            Socket.Bind(localEP);
        }

        public int ReceiveFrom(byte[] buffer, ref EndPoint remoteEP)
        {
            // Reads into the buffer from offset 0 up to its full length, then returns the datagram
            // length and sets remoteEP to the sender.
            return Socket.ReceiveFrom(buffer, 0, buffer.Length, SocketFlags.None, ref remoteEP);
        }

        public void SendTo(byte[] buffer, int size, EndPoint remoteEP)
        {
            try
            {
                Socket.SendTo(buffer, size, SocketFlags.None, remoteEP);
            }
            catch (SocketException e)
            {
                // On a non-blocking socket a full send buffer raises WouldBlock, so the datagram
                // is sent once more in blocking mode and then non-blocking mode is restored. The
                // message is printed in every caught case, and no socket error is rethrown.
                if (e.SocketErrorCode == SocketError.WouldBlock)
                {
                    Socket.Blocking = true;
                    Socket.SendTo(buffer, size, SocketFlags.None, remoteEP);
                    Socket.Blocking = false;
                }

                System.Console.WriteLine(e.Message);
            }
        }

        public void Broadcast(byte[] buffer, int size, EndPoint remoteEP)
        {
            // Broadcast permission is turned on only for this single send and turned off again
            // right after it.
            Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, true);
            Socket.SendTo(buffer, size, SocketFlags.None, remoteEP);
            Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, false);
        }

        public void Close()
        {
            Socket.Close();
        }

        #endregion

        #endregion
    }
}
