/*
 * Connection over a TCP socket that connects asynchronously but reports success or failure from
 * Open synchronously. Open starts BeginConnect and waits on _connectWait. OnConnect stores the
 * socket, starts the receive loop and then releases the wait. OnDataReceived copies each chunk out
 * of the shared buffer, hands it to the buffer delegates and posts the next receive. Process sends
 * an instruction and waits for its reply between PreProcess and PostProcess. Close cancels any
 * waiting process, tears down the socket and raises the closed event.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Talrenix.Communications
{
	public class TcpConnection : Connection
	{
		/// <summary>
		/// Starts signalled; Open resets it and OnConnect sets it only after a successful connect,
		/// so Open's wait ends only on success or timeout.
		/// </summary>
		private ManualResetEvent _connectWait = new ManualResetEvent(true);
		private Socket           _socket;
		private EndPoint         _endpoint;
		private const int        BufferSize = 8192;
		/// <summary>
		/// One receive is pending at a time, and each chunk is copied out before the next receive
		/// reuses this buffer.
		/// </summary>
		private byte[]           _buffer = new byte[BufferSize];

		public override bool Connected
		{
			get { return _socket != null && _socket.Connected; }
		}

		internal TcpConnection(IPAddress ipaddress, int port)
		{
			_endpoint = new IPEndPoint(ipaddress, port);

			var descriptor = new TcpDescriptor(ipaddress.ToString(), port);
			Descriptor = descriptor;
			Name = string.Concat(descriptor.IPAddress, ":", port);
		}

		protected override void Dispose(bool disposing)
		{
			_connectWait.Close();
		}

		public override bool Open()
		{
			try
			{
				// Reset before connecting so a signal from an earlier Open cannot be mistaken for
				// this one.
				_connectWait.Reset();

				var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, SendTimeout);
				socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, ReceiveTimeout);
				socket.BeginConnect(_endpoint, OnConnect, socket);

				// If the connection does not complete within ConnectTimeout, the socket is closed
				// and Open returns false.
				if (_connectWait.WaitOne(ConnectTimeout, false)) { return true; }
				else { socket.Close(); }
			}
			catch (Exception e)
			{
				TriggerExceptionThrown(e, ExceptionEventArgs.ExceptionType.Open);
			}

			return false;
		}

		private void OnConnect(IAsyncResult async)
		{
			var socket = async.AsyncState as Socket;

			bool forceClose = false;

			try
			{
				socket.EndConnect(async);
				if (socket.Connected)
				{
					// _socket is stored before the first receive is posted, because OnDataReceived
					// drops callbacks from any socket other than _socket.
					_socket = socket;
					socket.BeginReceive(_buffer, 0, BufferSize, SocketFlags.None, OnDataReceived, socket);
					// Signalled last, so by the time Open returns true the receive loop is already
					// running.
					_connectWait.Set();
				}
				else { forceClose = true; }
			}
			catch (SocketException) { forceClose = true; }
			catch (Exception e) { TriggerExceptionThrown(e, ExceptionEventArgs.ExceptionType.Open); forceClose = true; }
			finally 
			{
				// A failed or refused connect closes the socket here, since Open never keeps it.
				if (forceClose)
				{ 
					socket.Close();
				}
			}
		}

		public override void Close()
		{
			try
			{
				// this needs to be here because we know some command called pictures
				// didn't work so we wanted to make sure the pictures quit because
				// they were waiting for a command to end per protocol
				// instead of just cancelling a read
				// it didn't call close because there was no connance so the pictures
				// thread kept on going blocking the other commands
				CancelProcess();

				// Only the first Close after a connect finds a socket, so the closed event is
				// raised once per connection.
				if (_socket != null)
				{
					// A socket the peer has reset cannot be shut down, but is still closed.
					try { _socket.Shutdown(SocketShutdown.Both); }
					catch (SocketException) { }
					_socket.Close();
					_socket = null;
					ConnectionClosedEvent();
				}
			}
			catch (Exception e)
			{
				TriggerExceptionThrown(e, ExceptionEventArgs.ExceptionType.Close);
			}
		}

		public override bool SendPacket(byte[] data, int offset, int size)
		{
			try
			{
				// False is returned when there is no socket or the send throws; exceptions are
				// reported as Send errors.
				if (_socket != null && _socket.Send(data, offset, size, SocketFlags.None) > 0)
				{
					RawDataSentEvent(data, offset, size);
					return true;
				}
			}
			catch (Exception e)
			{
				TriggerExceptionThrown(e, ExceptionEventArgs.ExceptionType.Send);
			}

			return false;
		}

		public override ProcessError Process(Instruction instruction)
		{
			ProcessError error = ProcessError.None;

			try
			{
				PreProcess(instruction);

				// Only a send of the whole command counts; otherwise the result is SendTimeout and
				// no reply is awaited.
				if (_socket != null && _socket.Send(instruction.Command) == instruction.Command.Length)
				{
					RawDataSentEvent(instruction.Command, 0, instruction.Command.Length);

					error = ReceiveWaitHelper();
				}
				else { error = ProcessError.SendTimeout; }
			}
			catch(Exception e)
			{
				TriggerExceptionThrown(e, ExceptionEventArgs.ExceptionType.Send);
				error = ProcessError.UnknownError;
			}
			finally { PostProcess(error); }

			return error;
		}

		private void OnDataReceived(IAsyncResult async)
		{
			var socket = async.AsyncState as Socket;

			try
			{
				// Callbacks from a socket that has since been closed or replaced are ignored and
				// post no further receive.
				if (socket == _socket && socket.Connected)
				{
					int size = socket.EndReceive(async);
					// Zero bytes means the peer closed the connection, which ends the loop through
					// Close.
					if (size == 0)
					{
						Close();
					}
					else
					{
						// For 300 received bytes a new 300-byte array is passed on, and the
						// delegates run before the next receive is posted.
						var data = new byte[size];
						Buffer.BlockCopy(_buffer, 0, data, 0, data.Length);
						TriggerBufferDelegates(data, 0, size);
						socket.BeginReceive(_buffer, 0, BufferSize, SocketFlags.None, OnDataReceived, socket);
					}
				}
			}
			catch (SocketException)
			{
				// A socket error ends the connection instead of being reported as an exception.
				Close();
			}
			catch (Exception ex)
			{
				TriggerExceptionThrown(ex, ExceptionEventArgs.ExceptionType.Receive);
			}
		}
	}
}
