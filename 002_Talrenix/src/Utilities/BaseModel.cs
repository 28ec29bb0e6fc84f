/*
 * Keeps a device model connected and watched from one low-priority background thread. Callers set
 * ConnectionArgs and call StartPollThread. Each pass of PollThread waits up to PollInterval on
 * _evt, which ConnectionArgs and Dispose set to wake it early. It then either opens a link through
 * ConnectHandler or, while Connected, checks liveness from recent raw data or by retrying ReadId
 * up to PollThreshold times. Results go out as StatusPoll and ConnectionStateChanged events, and
 * _cea, _idresponse and _tickcount are shared between that thread and the callers and handlers
 * that set them.
 */
using System;
using System.Data;
using System.Linq;
using Talrenix.Communications;
using System.Threading;

namespace Talrenix.Utilities
{
	public abstract class BaseModel : IDisposable
	{
		public abstract XmlSettings Settings { get; }
		public abstract string FirmwareVersion { get; }
		public abstract int ChannelCount { get; }
		public abstract object this[int index] { get; }

		/// <summary>
		/// Exceptions from StatusPoll subscribers are swallowed, so a failing handler does not
		/// escape into PollThread.
		/// </summary>
		public void TriggerPollStatusEvent(PollStatus status)
		{
			if (StatusPoll != null)
			{
				try { StatusPoll(this, status); }
				catch { }
			}
		}
		
		/// <summary>
		/// Does nothing once disposed, since the wait handle may already be closed.
		/// ConnectWaitHandle is set only for EstablishSuccess and reset for every other state, so a
		/// waiter blocks again after any failure or disconnect.
		/// </summary>
		void TriggerConnectionStateChangedEvent(ConnectionState state, ConnectError error)
		{
			if (!_disposed)
			{
				if (state == ConnectionState.EstablishSuccess)
					_connectedevt.Set();
				else
					_connectedevt.Reset();

				if (ConnectionStateChanged != null)
				{
					try { ConnectionStateChanged(this, new ConnectionStateEventArgs(state, error)); }
					catch { }
				}
			}
		}
		
		/// <summary>
		/// Timing is in milliseconds: _pollinterval is both the WaitOne timeout and the quiet
		/// period before a ReadId poll. _pollthreshold is how many ReadId attempts may fail in a
		/// row before Disconnected is reported.
		/// </summary>
		int _pollinterval = 500;
		int _pollthreshold = 2;
		int _id;
		/// <summary>
		/// Environment.TickCount at the last raw data received, compared with the current count to
		/// decide whether a poll is due.
		/// </summary>
		int _tickcount;
		int _pollfails = 0;
		bool _disposed = false;
		bool _pollrunning = false;
		bool _pollid = true;
		/// <summary>
		/// Last ID response; null keeps Connected false, which sends PollThread back to
		/// ConnectHandler.
		/// </summary>
		protected object _idresponse;
		ConnectEventArgs _cea;

		/// <summary>
		/// Starts signalled, so the poll thread's first WaitOne returns at once and the first
		/// connect attempt is not delayed by a full interval.
		/// </summary>
		AutoResetEvent _evt = new AutoResetEvent(true);
		ManualResetEvent _connectedevt = new ManualResetEvent(false);
		
		Connection _c;

		#region Protected methods

		protected BaseModel(int id)
		{
			_id = id;
		}

		protected abstract bool ReadId(out object response);
		protected abstract void Disconnect();
		protected abstract void OnObjectParsed(object sender, object obj);
		protected abstract Connection GetConnection(ConnectEventArgs e);
		protected abstract bool VerifyConnection();

		#endregion

		#region Public methods

		/// <summary>
		/// A second call while the thread runs returns without starting another; as a background
		/// thread it does not keep the process alive.
		/// </summary>
		public void StartPollThread()
		{
			if (_pollrunning)
				return;
			
			_pollrunning = true;
			Thread t = new Thread(PollThread);
			t.Name = "BaseModel.PollThread";
			t.IsBackground = true;
			t.Priority = ThreadPriority.Lowest;
			t.Start();
		}

		/// <summary>
		/// Only clears the flag; the thread sees it at the top of its next pass, after the current
		/// wait and any ReadId retries finish.
		/// </summary>
		public void StopPollThread() { _pollrunning = false; }

		/// <summary>
		/// Repeat calls do nothing. Subscribers are dropped before _evt is set, so the woken poll
		/// thread has nobody left to notify; Disposed is raised last, after Dispose(bool).
		/// </summary>
		public void Dispose()
		{
			if (!_disposed)
			{
				_disposed = true;
				Disconnect();
				StatusPoll = null;
				ConnectionChanged = null;
				ConnectionArgsChanged = null;
				ConnectionStateChanged = null;
				_cea = null;
				// Wakes a waiting poll thread so it sees _disposed, leaves its loop and closes the
				// handles itself; without a poll thread they are closed here.
				_evt.Set();
				if (!_pollrunning)
				{
					_evt.Close();
					_connectedevt.Close();
				}
				Dispose(true);
				GC.SuppressFinalize(this);

				if (Disposed != null)
					Disposed(this, null);
				Disposed = null;
			}
		}

		protected virtual void Dispose(bool disposing)
		{
		}

		#endregion

		#region Public properties

		public event EventHandler ConnectionArgsChanged;
		public event TypedEventHandler<PollStatus> StatusPoll;
		public event TypedEventHandler<ConnectionStateEventArgs> ConnectionStateChanged;
		public event TypedEventHandler<Connection> ConnectionChanged;
		public event EventHandler Disposed;

		public int Id { get { return _id; } }
		/// <summary>
		/// True only after a successful ReadId stored a response and the connection object reports
		/// itself open.
		/// </summary>
		public bool Connected { get { return _idresponse != null && _c != null && _c.Connected; } }
		/// <summary>
		/// Only this setter raises ConnectionChanged; ConnectHandler assigns _c directly, so
		/// connects made by the poll thread do not raise it.
		/// </summary>
		public Connection Connection
		{
			get { return _c; }
			protected set
			{
				_c = value;
				if (ConnectionChanged != null)
					ConnectionChanged(this, value);
			}
		}

		public bool IsExceptionError { get; set; }
		
		/// <summary>
		/// Ignored after Dispose. Setting it wakes the poll thread at once: null makes the next
		/// pass disconnect and report Offline, and a new value is used for the next connect
		/// attempt.
		/// </summary>
		public ConnectEventArgs ConnectionArgs
		{
			get { return _cea; }
			set
			{
				if (!_disposed)
				{
					_cea = value;
					_evt.Set();
				
					if (ConnectionArgsChanged != null)
						ConnectionArgsChanged(this, null);
				}
			}
		}

		public WaitHandle ConnectWaitHandle
		{
			get { return _connectedevt; }
		}
		
		public bool PollId
		{
			get { return _pollid; }
			set { _pollid = value; }
		}

		public int PollInterval
		{
			get { return _pollinterval; }
			set { _pollinterval = value; }
		}

		public int PollThreshold
		{
			get { return _pollthreshold; }
			set { _pollthreshold = value; }
		}

		public ConnectError ConnError { get; set; }

		#endregion

		/// <summary>
		/// Returns true only when the connection opens, ReadId succeeds and VerifyConnection
		/// accepts the device. Any failure after GetConnection calls Disconnect and leaves _c null,
		/// so the poll thread tries again next pass.
		/// </summary>
		bool ConnectHandler(object sender, ConnectEventArgs e)
		{
            ConnectError connError = ConnectError.InvalidConnection;

			Connection c = GetConnection(e);

			if (c != null)
			{
				// connError starts at InvalidConnection. The ExceptionThrown handler below
				// overwrites it in this closure, so an OpenFailure report carries the mapped error
				// if the handler ran first, e.g. InvalidPort after an IOException.
				TriggerConnectionStateChangedEvent(ConnectionState.Initialize, connError);
				XmlSettings.SetRegistry(Settings,e);

				c.ExceptionThrown += delegate(object esender, ExceptionEventArgs ee)
				{
                    if (ee.ErrorType == ExceptionEventArgs.ExceptionType.NonFatal)
                    {
                        if (ee.Exception is UnauthorizedAccessException)
                        {
                            connError = ConnectError.AlreadyInUse;
                        }
                       if (ee.Exception is System.IO.IOException)
                        {
                            connError = ConnectError.InvalidPort;
                        }
                    }
                    else if(ee.ErrorType == ExceptionEventArgs.ExceptionType.Fatal)
                    {
                        connError = ConnectError.FatalNeedRestart;
                    }
                    ConnError = connError;
				};

				if (c.Open())
				{
					TriggerConnectionStateChangedEvent(ConnectionState.OpenSuccess, connError);

					// For a server connection an attach command with the device number is sent
					// first, and the thread sleeps 250 ms before ReadId.
					if (e.ConnectionType == ConnectionType.Server)
					{
						c.SendPacket(SocketServer.GenerateAttachCommand(e.ConnectionInfo.DeviceNumber));
						Thread.Sleep(250);
					}

					_cea = e;
					_c = c;
					
					// Removing before adding keeps exactly one subscription when the same
					// connection object comes back on a reconnect.
					_c.ObjectParsed -= OnObjectParsed;
					_c.ObjectParsed += OnObjectParsed;

					_c.RawDataReceived -= OnRawDataReceived;
					_c.RawDataReceived += OnRawDataReceived;

					TriggerPollStatusEvent(PollStatus.ConnectFail);

					if (ReadId(out _idresponse))
					{
						TriggerPollStatusEvent(PollStatus.Online);
						if (VerifyConnection())
						{
							TriggerConnectionStateChangedEvent(ConnectionState.EstablishSuccess, ConnectError.None);
							Settings.AC.Enabled = true;
							Settings.Save();
							return true;
						}
						else
						{
							TriggerConnectionStateChangedEvent(ConnectionState.EstablishFailure, ConnectError.InvalidId);
						}
					}
					else
					{
						TriggerConnectionStateChangedEvent(ConnectionState.EstablishFailure, ConnectError.InvalidId);
					}					
				}
				else
				{
					TriggerConnectionStateChangedEvent(ConnectionState.OpenFailure, connError); 
				}
				Disconnect();
			}
			_c = null;
			
			return false;
		}

		/// <summary>
		/// Any received bytes count as proof of life: the timestamp pushes back the next ReadId
		/// poll, and the connection info is marked active, which lets PollThread skip polling.
		/// </summary>
		void OnRawDataReceived(object sender, BufferEventArgs e)
		{
			// Ignore buffer, it's better this way...
			_tickcount = System.Environment.TickCount;
            if (_cea != null)
            {
                _cea.ConnectionInfo.SetActive();
            }
		}

		void PollThread()
		{
			// delta is a quarter of the interval, taken once at thread start, so later
			// PollInterval changes do not alter it. With 500 ms, delta is 125, and a poll starts
			// once more than 375 ms have passed since the last raw data.
			int delta = _pollinterval / 4;

			while (_pollrunning && !_disposed)
			{
				_evt.WaitOne(_pollinterval);
				// Read once, since Dispose or ConnectionArgs may clear _cea on another thread.
				ConnectEventArgs cea = _cea;
				if (cea == null)
				{
                    Disconnect();
					_idresponse = null;
                    TriggerConnectionStateChangedEvent(ConnectionState.Disconnected, ConnectError.None);
                    TriggerPollStatusEvent(PollStatus.Offline);
					continue;
				}

                if (Connected)
				{	
					if (_pollid)
					{
						// If we've read something from the device recently
						// that's proof enough we're connected. Also, read
						// activity resets the _tickcount. Double check that
						// there is an _idresponse from the initial connect
						// so that we call Disconnect and reset the status.
						if (cea.ConnectionInfo.IsActive() && _idresponse != null)
						{
							_pollfails = 0;
							continue;
						}
						
						// Better than ensuring a timer thread wait, avoids timer
						// tick issues that can cause an early poll. We need to
						// wake the receive thread in the connection object a little
						// before the interval is up so the ReadId doesn't wait any.
						if (Math.Abs(Environment.TickCount - _tickcount) + delta > _pollinterval)
						{	
							// Retries continue while ++_pollfails stays under PollThreshold. With
							// the default 2 and a count of 0, a first failure raises PollFail and
							// retries; a second makes the count 2 and ends the loop offline. At
							// least one attempt is always made.
							bool online = false;
							do
							{
								if (ReadId(out _idresponse))
								{
									_pollfails = 0;
									TriggerPollStatusEvent(PollStatus.Online);
									
									// Leave the retry loop, no need to
									// poll again.
									online = true;
									break;
								}
								else
								{
									TriggerPollStatusEvent(PollStatus.PollFail);
								}
							}
							while (++_pollfails < _pollthreshold);
							
							if (!online)
							{
								// Out of retries, we're disconnected.
								Disconnect();
								// Clearing _idresponse makes Connected false, so the next pass
								// goes to ConnectHandler.
								_idresponse = null;
								TriggerConnectionStateChangedEvent(ConnectionState.Disconnected, ConnectError.None);
								_pollfails = 0;
							}
						}
					}
				}
				
				// Silence! We're obviously not connected or configured to poll
				// for the ID. Try to open a connection to the device by raising
				// a connect event.
				else
				{	
					// On failure, IsTcpConnAlreadyInUse may clear _cea, which turns the next pass
					// into a disconnect and Offline report instead of another connect attempt.
					if (ConnectHandler(this, cea))
						TriggerPollStatusEvent(PollStatus.Online);
					else
					{
						TriggerPollStatusEvent(PollStatus.ConnectFail);
                        IsTcpConnAlreadyInUse();
					}
				}
			}

			// When Dispose ended the loop, this thread closes the handles; after StopPollThread
			// alone they stay open for a later StartPollThread.
			if (_disposed)
			{
				_evt.Close();
				_connectedevt.Close();
			}
		}

		/// <summary>
		/// Acts only for TCP targets on a port other than 10001, asking
		/// TelnetInterface.CloseConnection about the device address. It returns true, raises
		/// AlreadyInUse and Offline and drops ConnectionArgs only when that call reports a closed
		/// connection and a non-blank remote address matching none of this machine's local
		/// addresses.
		/// </summary>
		bool IsTcpConnAlreadyInUse()
		{
			bool theirprgmopened = false;
			string theirprgmIPAddr = "";
			bool call_telnet = false;
			bool connclosed = false;
			ConnectEventArgs cea = _cea;

			if (cea != null)
			{
				if (cea.ConnectionInfo.IPAddress != null)
				{
					if (cea.ConnectionInfo.TcpPort != 10001) //external connection
					{
						call_telnet = true;
					}
				}
			}

			if (call_telnet)
			{
				connclosed = Telnet.UI.TelnetInterface.CloseConnection(cea.ConnectionInfo.IPAddress.ToString(), out theirprgmIPAddr, false);
			}

            if (connclosed)
            {
                if (theirprgmIPAddr != null)
                {
                    if (!string.IsNullOrWhiteSpace(theirprgmIPAddr))
                    {
                        // find out if our local IP is the one in control of the port

                        bool weopenedtheport = false;
                        string[] ipv4list = Telnet.UI.TelnetInterface.GetLocalIPAddress();

                        if (ipv4list != null)
                        {
                            foreach (string IPv4 in ipv4list)
                            {
                                if (String.Compare( theirprgmIPAddr, IPv4) == 0)
                                {
                                    weopenedtheport = true;
                                }
                            }
                        }

                        theirprgmopened = !weopenedtheport;
                        if (theirprgmopened)
                        {
                            // if other process attempted to talk on the same TCP port.
                            TriggerConnectionStateChangedEvent(ConnectionState.OpenFailure, ConnectError.AlreadyInUse);
                            TriggerPollStatusEvent(PollStatus.Offline);
                            _cea = null; // pollthread will see this as null and disconnect
                        }
                    }
                }
            }

            return theirprgmopened;
		}
	}

	public class ConnectionStateEventArgs
	{
		public ConnectionState ConnectionState { get; private set; }
		public ConnectError ConnectError { get; private set; }

		internal ConnectionStateEventArgs(ConnectionState state, ConnectError error)
		{
			ConnectError = error;
			ConnectionState = state;
		}
	}
}
