/*
 * Joins a multicast group on each eligible network interface, with one UDP socket per interface,
 * and raises MessageReceived for every datagram that arrives. Each event carries a copy of the
 * datagram and an opaque Context that records the receiving socket and the sender. Send takes that
 * Context back as its originator and replies to the sender through the same socket. Start fills
 * _socketStates, Send looks sockets up in it, and Stop closes and clears them. Receive callbacks
 * that are still pending on closed sockets end in ObjectDisposedException, which is caught.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;

namespace Melledor.StreamingServer.Udp
{
    class MulticastListener
    {
        /// <summary>
        /// The sender argument is a private Context, so subscribers can only hand it back to Send
        /// as the originator. Handlers run inside the receive callback, before the next receive on
        /// that socket is started.
        /// </summary>
        public event EventHandler<MessageEventArgs> MessageReceived;

        /// <summary>
        /// Holds one entry per interface that got through bind and group join in Start.
        /// </summary>
        private List<SocketState> _socketStates = new List<SocketState>();

        public MulticastListener(IPEndPoint multicastEndPoint)
        {
            this.MulticastEndPoint = multicastEndPoint;
        }

        public IPEndPoint MulticastEndPoint { get; }

        public void Start()
        {
            foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Interfaces that cannot do multicast, loopback interfaces and interfaces that are
                // not up are skipped before any socket is made.
                if (!networkInterface.SupportsMulticast ||
                    NetworkInterfaceType.Loopback == networkInterface.NetworkInterfaceType ||
                    OperationalStatus.Up != networkInterface.OperationalStatus)
                {
                    continue;
                }

                var iPProperties = networkInterface.GetIPProperties();
                // Mono lists no multicast addresses on Linux, so the check only holds on Windows.
                if (!iPProperties.MulticastAddresses.Any() && Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    continue;
                }

                // Each unicast address of the interface is tried in turn until one succeeds, so
                // each interface gets at most one socket.
                foreach (UnicastIPAddressInformation iPInfo in iPProperties.UnicastAddresses)
                {
                    var iPAddress = iPInfo.Address;

                    try
                    {
                        // The address must match the group's family, so for an IPv4 group an
                        // interface's IPv6 addresses are passed over.
                        if (iPAddress.AddressFamily != this.MulticastEndPoint.AddressFamily)
                        {
                            continue;
                        }

                        // Turning off exclusive use and setting ReuseAddress lets several sockets,
                        // one per interface, bind the same group port.
                        var socket = new Socket(this.MulticastEndPoint.AddressFamily, System.Net.Sockets.SocketType.Dgram, ProtocolType.Udp)
                        {
                            ExclusiveAddressUse = false
                        };

                        socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);

                        var socketState = new SocketState(socket);

                        // Binding to the interface address rather than Any ties each socket to one
                        // interface on Windows; Linux delivers no group datagrams to such a socket.
                        var ipEndPoint = new IPEndPoint(Environment.OSVersion.Platform == PlatformID.Win32NT ? iPAddress : this.GetIPAddressAny(iPAddress.AddressFamily), this.MulticastEndPoint.Port);
                        socketState.Socket.Bind(ipEndPoint);
                        Program.Trace(TraceLevel.Info, "{0} = {1}", networkInterface.Name, socketState.Socket.LocalEndPoint );

                        // Joins the group on this interface, chosen by its address for IPv4 or by
                        // its scope id for IPv6.
                        socketState.Socket.SetSocketOption(this.GetSocketOptionLevel(this.MulticastEndPoint.AddressFamily), SocketOptionName.AddMembership, this.GetMulticastOption(this.MulticastEndPoint.Address, iPAddress));

                        // A socket is added only after bind and join succeed; if either throws,
                        // the catch below logs it and the next address is tried.
                        this._socketStates.Add(socketState);

                        // Placeholder with the family's any-address; the receive overwrites it
                        // with the sender's endpoint.
                        EndPoint endPoint = new IPEndPoint(this.MulticastEndPoint.AddressFamily == AddressFamily.InterNetwork ? IPAddress.Any : IPAddress.IPv6Any, 0);
                        socketState.Socket.BeginReceiveFrom(socketState.ReceiveBuffer, 0, socketState.ReceiveBuffer.Length, SocketFlags.None, ref endPoint, this.OnEndReceiveFrom, socketState);
                        break;
                    }
                    catch (Exception exception)
                    {
                        Program.Trace(TraceLevel.Warning, "{0} = {1} - Exeption: 0x{2:X})", networkInterface.Name, iPAddress, exception.HResult );
                    }
                }
            }
        }

        public void Stop()
        {
            // Closing a socket completes its pending BeginReceiveFrom, and OnEndReceiveFrom then
            // ends in ObjectDisposedException.
            foreach (var socketState in this._socketStates)
            {
                var socket = socketState.Socket;
                if (socket == null) continue;
                try
                {
                    socket.Close();
                }
                catch( Exception exception )
                {
                    Program.Trace(TraceLevel.Info, "MulticastListener::Stop : 0x{0:X}", exception.HResult);
                }
            }

            // After Clear, Send finds no socket to match, so replies to earlier Contexts are
            // dropped.
            this._socketStates.Clear();
        }

        /// <summary>
        /// Does nothing unless the originator is a Context from MessageReceived and the message is
        /// non-empty.
        /// </summary>
        public void Send(object originator, byte[] message)
        {
            Context context = originator as Context;
            if (context == null)
            {
                return;
            }

            if (message == null || message.Length == 0)
            {
                return;
            }

            // Matching is by reference, so the reply leaves through the socket, and so the
            // interface, that received the request.
            foreach (var socketState in this._socketStates)
            {
                if (context.SocketState == socketState)
                {
                    try
                    {
                        Program.Trace(TraceLevel.Info, "-> {0,-21} {1}", context.RemoteEndPoint, Encoding.ASCII.GetString(message));
                        // The send is started and not awaited; OnEndSendTo completes it.
                        socketState.Socket.BeginSendTo(message, 0, message.Length, SocketFlags.None, context.RemoteEndPoint, this.OnEndSendTo, socketState);
                    }
                    catch
                    {
                    }
                    break;
                }
            }
        }

        private void OnEndReceiveFrom(IAsyncResult result)
        {
            var socketState = result.AsyncState as SocketState;
            if (socketState == null || socketState.Socket == null)
            {
                return;
            }

            // Placeholder of the group's family; EndReceiveFrom replaces it with the sender, and
            // the same variable is then passed to the re-arm below.
            EndPoint endPoint = new IPEndPoint(this.GetIPAddressAny(this.MulticastEndPoint.AddressFamily), 0);
            try
            {
                // The receive is re-armed only after the handler returns, so a slow handler delays
                // the next datagram on this socket. Receiving continues after an exception unless
                // the socket was closed.
                var dataLength = socketState.Socket.EndReceiveFrom(result, ref endPoint);
                Program.Trace(TraceLevel.Info, "<- {0,-21} {1}", endPoint, Encoding.ASCII.GetString(socketState.ReceiveBuffer, 0, dataLength));
                this.OnMessageReceived( socketState, endPoint, dataLength );
            }
            catch( ObjectDisposedException )
            {
                // Socket was closed - the re-arm below ends the same way
            }
            catch( Exception exception )
            {
                Program.Trace(TraceLevel.Warning, "MulticastListener::OnEndReceiveFrom: 0x{0:X}", exception.HResult);
            }

            try
            {
                // The same buffer is reused for the next datagram, which works because
                // OnMessageReceived has already copied the data out.
                socketState.Socket.BeginReceiveFrom(socketState.ReceiveBuffer, 0, socketState.ReceiveBuffer.Length, SocketFlags.None, ref endPoint, this.OnEndReceiveFrom, socketState);
            }
            catch( ObjectDisposedException )
            {
                // Socket was closed - nothing to do
            }
            catch( Exception exception )
            {
                Program.Trace(TraceLevel.Warning, "MulticastListener::OnEndReceiveFrom: 0x{0:X}", exception.HResult);
            }
        }

        /// <summary>
        /// Empty datagrams, lengths beyond the buffer and missing senders raise no event.
        /// </summary>
        private void OnMessageReceived( SocketState socketState, EndPoint remoteEndPoint, int dataLength )
        {
            if( socketState == null ||
                socketState.ReceiveBuffer == null ||
                socketState.ReceiveBuffer.Length == 0 ||
                dataLength == 0 ||
                dataLength > socketState.ReceiveBuffer.Length ||
                remoteEndPoint == null )
            {
                return;
            }

            // Copying the delegate to a local keeps an unsubscribe between the check and the call
            // from leaving a null.
            var messageReceived = this.MessageReceived;
            if( messageReceived != null )
            {
                // With no subscribers nothing is copied; otherwise the copy decouples the event
                // data from the reused receive buffer.
                var message = new byte[dataLength];

                Buffer.BlockCopy(socketState.ReceiveBuffer, 0, message, 0, dataLength);

                messageReceived(new Context(socketState, remoteEndPoint), new MessageEventArgs(message));
            }
        }

        private void OnEndSendTo(IAsyncResult result)
        {
            var socketState = result.AsyncState as SocketState;
            if (socketState == null || socketState.Socket == null)
            {
                return;
            }

            try
            {
                socketState.Socket.EndSendTo(result);
            }
            catch( ObjectDisposedException )
            {
                // Socket was closed - nothing to do
            }
            catch (Exception exception)
            {
                Program.Trace(TraceLevel.Warning, "MulticastListener::OnEndSendTo: 0x{0:X}", exception.HResult);
            }
        }

        private IPAddress GetIPAddressAny(AddressFamily addressFamily)
        {
            if (addressFamily == AddressFamily.InterNetworkV6)
            {
                return IPAddress.IPv6Any;
            }

            return IPAddress.Any;
        }

        /// <summary>
        /// A group endpoint of the IPv6 family gets the IPv6 option level; any other gets the IPv4
        /// one.
        /// </summary>
        private SocketOptionLevel GetSocketOptionLevel( AddressFamily addressFamily )
        {
            if( this.MulticastEndPoint.AddressFamily == AddressFamily.InterNetworkV6 )
            {
               return SocketOptionLevel.IPv6;
            }

            return SocketOptionLevel.IP;
        }

        /// <summary>
        /// Returns object because SetSocketOption takes the membership option as an object; null
        /// comes back when the addresses are missing or of different families.
        /// </summary>
        private object GetMulticastOption(IPAddress multicastAddress, IPAddress localAddress)
        {
            if (multicastAddress == null || localAddress == null ||
                multicastAddress.AddressFamily != localAddress.AddressFamily)
            {
                return null;
            }

            if (multicastAddress.AddressFamily != AddressFamily.InterNetworkV6)
            {
                return new MulticastOption(multicastAddress, localAddress);
            }

            // IPv6 membership names the interface by index, taken from the local address's
            // ScopeId.
            return new IPv6MulticastOption(multicastAddress, localAddress.ScopeId);
        }

        #region Nested Class	

        private class SocketState
        {
            public SocketState(Socket socket)
            {
                this.Socket = socket;
                // 65536 bytes is larger than any UDP payload, so datagrams are never cut short.
                this.ReceiveBuffer = new byte[65536];
            }

            public Socket Socket { get; private set; }

            public byte[] ReceiveBuffer { get; private set; }
         }

        private class Context
        {
            public Context(SocketState socketState, EndPoint remoteEndPoint)
            {
                this.SocketState = socketState;
                this.RemoteEndPoint = remoteEndPoint;
            }

            public SocketState SocketState { get; }

            public EndPoint RemoteEndPoint { get; }
        }

        public class MessageEventArgs : EventArgs
        {
            public MessageEventArgs(byte[] message)
            {
                this.Message = message;
            }

            public byte[] Message { get; private set; }
        }
        #endregion
    }
}
