/*
 * Accepts incoming TCP connections on a port and raises TelnetClientReceived with a TelnetClient
 * that wraps each accepted socket. Start creates one or two TcpListener objects, starts them and
 * posts an asynchronous accept on each. OnAcceptSocket completes that accept, posts the next one
 * while the listener is still current, and builds the client. Start, Stop and the accept callback
 * all go through Globals.MyLock on _objectLock around the two listener fields. Stop nulls those
 * fields, so an accept that completes afterwards stops its own listener instead of posting another
 * accept.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;

namespace Melledor.StreamingServer.Telnet
{
	//#################################################

	internal class TelnetClientEventArgs : EventArgs
	{
		public TelnetClientEventArgs(TelnetClient telnetClient)
		{
			TelnetClient = telnetClient;
		}
		//============================================

		public TelnetClient TelnetClient { get; }
	}

	//#################################################

	internal class TelnetExceptionEventArgs : EventArgs
	{
		public TelnetExceptionEventArgs(Exception exception)
		{
			Exception = exception;
		}
		//============================================

		public Exception Exception { get; }
	}

	//#################################################

	internal class TelnetListener
	{
		/// <summary>
		/// Raised from the asynchronous accept callback, outside the lock, once per client that was
		/// built successfully.
		/// </summary>
		public event EventHandler<TelnetClientEventArgs> TelnetClientReceived;

		private object _objectLock = new object();
		/// <summary>
		/// When an explicit address is given, the only listener is kept here, whatever the address
		/// family.
		/// </summary>
		private TcpListener _listenerV6;
		private TcpListener _listenerV4;

		public TelnetListener(int port) : this(null, port) { }

		public TelnetListener(IPAddress ipAddress, int port)
		{
			Started = false;
			IPAddress = ipAddress;
			Port = port;
		}

		public bool Started { get; private set; }
	
		public IPAddress IPAddress { get; }
		public int Port { get; }
		//============================================

		public void Start()
		{
			Globals.MyLock(_objectLock, "_objectLock", () =>
			{
				// A second Start throws. After a failed Start or a Stop, both fields are null
				// again, so Start may be called again.
				if (_listenerV4 != null || _listenerV6 != null)
					throw new InvalidOperationException();

				// Records the last stage reached (1 IPv6 setup, 2 IPv4 setup, 3 IPv6 start, 4 IPv4
				// start) for the exception message.
				int errorCode = 0;
				try
				{
					if (IPAddress != null)
						_listenerV6 = new TcpListener(IPAddress, Port);
					else
					{
						if (Socket.OSSupportsIPv6)
						{
							errorCode = 1;
							// Creates a TcpListener to accept incoming IPv6 connections on port Port
							_listenerV6 = new TcpListener(IPAddress.IPv6Any, Port);
							// On Windows major version 6 and above, and on other systems, a single dual-mode IPv6 socket
							// also takes IPv4, so no separate IPv4 listener is created.
							if ((!Environment.OSVersion.Platform.ToString().ToLower().StartsWith("win") ||
								Environment.OSVersion.Version.Major >= 6) &&
								Socket.OSSupportsIPv4)
							{
								// Sets the socket not to accept only IPv6 connections
								_listenerV6.Server.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.IPv6Only, 0);
							}
						}
						// A separate IPv4 listener is created only when there is no IPv6 listener,
						// or on Windows below major version 6, where the IPv6 socket was not
						// switched to dual mode.
						if (Socket.OSSupportsIPv4)
						{
							errorCode = 2;
							if (Environment.OSVersion.Platform.ToString().ToLower().StartsWith("win"))
							{
								if (Environment.OSVersion.Version.Major < 6 || _listenerV6 == null)
									_listenerV4 = new TcpListener(IPAddress.Any, Port);
							}
							else if (_listenerV6 == null)
								_listenerV4 = new TcpListener(IPAddress.Any, Port);
						}
					}

					if (_listenerV6 != null)
					{
						errorCode = 3;
						_listenerV6.Start();
						// The listener itself is passed as the async state so that OnAcceptSocket
						// knows which listener completed.
						_listenerV6.BeginAcceptSocket(new AsyncCallback(OnAcceptSocket), _listenerV6);
					}

					if (_listenerV4 != null)
					{
						errorCode = 4;
						_listenerV4.Start();
						_listenerV4.BeginAcceptSocket(new AsyncCallback(OnAcceptSocket), _listenerV4);
					}

					Started = true;
				}
				catch (Exception e)
				{
					// Rolls back whatever was created, so a failed Start leaves both fields null.
					if (_listenerV6 != null)
					{
						try { _listenerV6.Stop(); } catch { } finally { _listenerV6 = null; }
					}
					if (_listenerV4 != null)
					{
						try { _listenerV4.Stop(); } catch { } finally { _listenerV4 = null; }
					}

					throw new ApplicationException($"TelnetListener::Start Failed, Port {Port}, error code = {errorCode}", e);
				}
			});
		}
		//============================================

		public void Stop()
		{
			Globals.MyLock(_objectLock, "_objectLock", () =>
			{
				if (_listenerV6 != null)
				{
					try { _listenerV6.Stop(); } catch { } finally { _listenerV6 = null; }
				}
				if (_listenerV4 != null)
				{
					try { _listenerV4.Stop(); } catch { } finally { _listenerV4 = null; }
				}
			});
			// Started is cleared after the lock is released.
			Started = false;
		}
		//============================================

		private void OnAcceptSocket(IAsyncResult result)
		{
			if (!(result.AsyncState is TcpListener listener))
				return;

			Socket socket = null;
			try
			{
				// EndAcceptSocket throws once the listener has been stopped. The socket then stays
				// null, and the method returns after the lock step.
				socket = listener.EndAcceptSocket(result);
			}
			catch
			{
				CleanUpSocket(ref socket);
			}

			Globals.MyLock(_objectLock, "_objectLock", () =>
			{
				// A listener no longer held in either field (after Stop or a restart) is stopped
				// here instead of getting another accept.
				if (listener == _listenerV6 || listener == _listenerV4)
				{
					try { listener.BeginAcceptSocket(new AsyncCallback(OnAcceptSocket), listener); } catch { }
				}
				else
					try { listener.Stop(); } catch { } finally { listener = null; }
			});

			if (socket == null)
				return;

			NetworkStream networkStream = null;
			try
			{
				// Passing true makes the stream own the socket, so disposing the stream also
				// closes the socket.
				networkStream = new NetworkStream(socket, true);
			}
			catch
			{
				CleanUpSocket(ref socket);
			}

			if (networkStream == null)
				return;

			TelnetClient client = null;
			try
			{
				client = new TelnetClient(socket.RemoteEndPoint.ToString(), networkStream);
			}
			catch
			{
				SafeDispose(networkStream);
			}

			if (client != null)
				TelnetClientReceived?.Invoke(this, new TelnetClientEventArgs(client));
		}
		//============================================

		private void CleanUpSocket(ref Socket socket)
		{
			if (socket != null)
			{
				try
				{
					// Shutdown Socket...
					try
					{
						socket.Shutdown(SocketShutdown.Both);
					}
					catch { }

					// Close Socket...
					try
					{
						socket.Close();
					}
					catch { }
				}
				catch { }
				finally
				{
					socket = null;
				}
			}
		}
		//============================================

		private void SafeDispose(IDisposable disposable)
		{
			if (disposable != null)
			{
				try
				{
					disposable.Dispose();
				}
				catch { }
			}
		}
	}
}
