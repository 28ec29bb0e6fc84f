using System;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.InteropServices;
using System.Threading;
using System.Text;

namespace Talrenix.Communications
{
	public partial class UsbConnection : Connection
	{
		private const int SLEEP_MS = 200;

		#region FTD2XX Enums, Constants
		// flags for FT_OpenEx
		public const uint FT_LIST_NUMBER_ONLY = 0x80000000;
		public const uint FT_LIST_BY_INDEX = 0x40000000;
		public const uint FT_LIST_ALL = 0x20000000;

		/// <summary>
		/// Values for the dwFlags argument of FT_OpenEx. Open uses only FT_OPEN_BY_SERIAL_NUMBER.
		/// </summary>
		public const uint FT_OPEN_BY_SERIAL_NUMBER = 1;
		public const uint FT_OPEN_BY_DESCRIPTION = 2;
		public const uint FT_OPEN_BY_LOCATION = 4;

		public const byte FT_BITS_8 = 8;
		public const byte FT_BITS_7 = 7;
		public const byte FT_BITS_6 = 6;
		public const byte FT_BITS_5 = 5;

		/// <summary>
		/// Stop bit values are codes, not counts: FT_STOP_BITS_1 is 0 and FT_STOP_BITS_1_5 is 1.
		/// The FT_BITS_n values, by contrast, equal the number of data bits.
		/// </summary>
		public const byte FT_STOP_BITS_1 = 0;
		public const byte FT_STOP_BITS_1_5 = 1;
		public const byte FT_STOP_BITS_2 = 2;

		public const byte FT_PARITY_NONE = 0;
		public const byte FT_PARITY_ODD = 1;
		public const byte FT_PARITY_EVEN = 2;
		public const byte FT_PARITY_MARK = 3;
		public const byte FT_PARITY_SPACE = 4;

		/// <summary>
		/// Flow control values are ushort to match the UInt16 argument of FT_SetFlowControl.
		/// </summary>
		public const ushort FT_FLOW_NONE = 0;
		public const ushort FT_FLOW_RTS_CTS = 0x0100;
		public const ushort FT_FLOW_DTR_DSR = 0x0200;
		public const ushort FT_FLOW_XON_XOFF = 0x0400;

		/// <summary>
		/// Purge flags are bits, so FT_PURGE_RX | FT_PURGE_TX is 3 and clears both directions.
		/// </summary>
		public const byte FT_PURGE_RX = 1;
		public const byte FT_PURGE_TX = 2;

		public const uint FT_EVENT_RXCHAR = 1;
		public const uint FT_EVENT_MODEM_STATUS = 2;

		// To set the baud rate on the FT232R and FT245R
		// simply set the dwBaudRate parameter in the 
		// SetBaudRate function to 3000000 / (n + 2Y) 
		// where n is an integer between 2 and 16384
		// and Y is a fractional number represented by 
		// a three bit value
		public const uint FT_BAUD_300 = 300;
		public const uint FT_BAUD_600 = 600;
		public const uint FT_BAUD_1200 = 1200;
		public const uint FT_BAUD_2400 = 2400;
		public const uint FT_BAUD_4800 = 4800;
		public const uint FT_BAUD_9600 = 9600;
		public const uint FT_BAUD_14400 = 14400;
		public const uint FT_BAUD_19200 = 19200;
		public const uint FT_BAUD_38400 = 38400;
		public const uint FT_BAUD_57600 = 57600;
		public const uint FT_BAUD_115200 = 115200;
		public const uint FT_BAUD_230400 = 230400;
		public const uint FT_BAUD_460800 = 460800;
		public const uint FT_BAUD_921600 = 921600;

		/// <summary>
		/// The constructor replaces this with its baudrate. As a worked case of the formula above,
		/// 115200 needs n = 3000000 / 115200 ≈ 26.04 with Y = 0, and n = 26 gives about 115385,
		/// which is 0.16% high.
		/// </summary>
		private uint _ft_baud = FT_BAUD_115200;
		/// <summary>
		/// 0x10 is 16. FT_SetLatencyTimer takes a single byte, so values run from 0 to 255.
		/// </summary>
		private byte _ft_latency = 0x10; 
		#endregion

		#region NativeMethods
		/// <summary>
		/// Entry points in FTD2XX.dll. Each returns FT_STATUS, and this class treats only FT_OK as
		/// success.
		/// </summary>
		internal static class NativeMethods
		{
			// Summary:
			//     This function opens a device and returns a handle which will be required
			//     for subsequent accesses.
			// Parameters:
			//   pvArg1:
			//     An ANSI string reresenting the serial number of the device if the dwFlags is
			//     FT_OPEN_BY_SERIAL_NUMBER, location ID of device if dwFlags is
			//     FT_OPEN_BY_LOCATION or description of the device if dwFlags is
			//     FT_OPEN_BY_DESCRIPTION.
			//   dwFlags:
			//     Determines how to open the device. Can be one of the following:
			//     FT_OPEN_BY_LOCATION, FT_OPEN_BY_SERIAL_NUMBER or
			//     FT_OPEN_BY_DESCRIPTION.
			//   ftHandle:
			//     A pointer to a variable of type FT_HANDLE where the handle will be stored.
			//     This handle must be used to access the device.
			// Returns:
			//     Returns FT_STATUS. FT_OK if successful, otherwise it returns an error code.
			[DllImport("FTD2XX.dll")]
			public static extern FT_STATUS FT_OpenEx([MarshalAs(UnmanagedType.LPStr)]String pvArg1, UInt32 dwFlags, ref IntPtr ftHandle);

			// Summary:
			//     Close an open device.
			// Parameters:
			//   ftHandle:
			//     Handle of the device.
			// Returns:
			//     Returns FT_STATUS. FT_OK if successful, otherwise it returns an error code.
			[DllImport("FTD2XX.dll")]
			public static extern FT_STATUS FT_Close(IntPtr ftHandle);

			// Summary:
			//     Read data from the device.
			// Parameters:
			//   ftHandle:
			//     Handle of the device.
			//   lpBuffer:
			//     Pointer to the buffer that receives the data from the device (read).
			//   dwBytesToRead:
			//     Number of bytes to be read from the device.
			//   lpdwBytesReturned:
			//     Pointer to a variable of type DWORD which gets the number of bytes read from
			//     the device.
			// Returns:
			//     Returns FT_STATUS. FT_OK if successful, otherwise it returns an error code.
			[DllImport("FTD2XX.dll")]
			public static extern unsafe FT_STATUS FT_Read(IntPtr ftHandle, byte* lpBuffer, UInt32 dwBytesToRead, out UInt32 lpdwBytesReturned);

			// Summary:
			//     Write data to the device.
			// Parameters:
			//   ftHandle:
			//     Handle of the device.
			//   lpBuffer:
			//     Pointer to the buffer that contains the data to be written to the device.
			//   dwBytesToWrite:
			//     Number of bytes to write to the device.
			//   lpdwBytesWritten:
			//     Pointer to a variable of type DWORD which gets the number of bytes written
			//     to the device.
			// Returns:
			//     Returns FT_STATUS. FT_OK if successful, otherwise it returns an error code.
			[DllImport("FTD2XX.dll")]
			public static extern unsafe FT_STATUS FT_Write(IntPtr ftHandle, byte* lpBuffer, UInt32 dwBytesToWrite, out UInt32 lpdwBytesWritten);

			// Summary:
			//     Sets the baud rate for the device.
			// Parameters:
			//   ftHandle:
			//     Handle of the device.
			//   dwBaudRate:
			//     Baud rate value. Please refer to Remarks.
			// Returns:
			//     Returns FT_STATUS. FT_OK if successful, otherwise it returns an error code.
			// Remarks:
			//     To set a non-standard baud rate simply set the desired baud rate in the
			//     dwBaudRate parameter. Non-standard baud rates should be within the
			//     operational limits (300 baud to 3000000 baud).
			//
			//     To set the baud rate on the FT232R and FT245R simply set the dwBaudRate
			//     parameter in the SetBaudRate function to 3000000 / (n + 2Y) where n is an
			//     integer between 2 and 16384 and Y is a fractional number represented by a
			//     three bit value.
			[DllImport("FTD2XX.dll")]
			public static extern FT_STATUS FT_SetBaudRate(IntPtr ftHandle, UInt32 dwBaudRate);

			// Summary:
			//     Set the data characteristics for the device.
			// Parameters:
			//   ftHandle:
			//     Handle of the device.
			//   uWordLength:
			//     Data bits. Can be FT_BITS_8, FT_BITS_7, FT_BITS_6 or FT_BITS_5.
			//   uStopBits:
			//     Stop bits. Can be FT_STOP_BITS_1 or FT_STOP_BITS_2.
			//   uParity:
			//     Parity. Can be FT_PARITY_NONE, FT_PARITY_ODD, FT_PARITY_EVEN, FT_PARITY_MARK
			//     or FT_PARITY_SPACE.
			// Returns:
			//     Returns FT_STATUS. FT_OK if successful, otherwise it returns an error code.
			[DllImport("FTD2XX.dll")]
			public static extern FT_STATUS FT_SetDataCharacteristics(IntPtr ftHandle,
				Byte uWordLength, Byte uStopBits, Byte uParity);

			// Summary:
			//     Set the flow control for the device.
			// Parameters:
			//   ftHandle:
			//     Handle of the device.
			//   usFlowControl:
			//     Determines the type of flow control. Can be either FT_FLOW_NONE,
			//     FT_FLOW_RTS_CTS, FT_FLOW_DTR_DSR or FT_FLOW_XON_XOFF.
			//   uXon:
			//     Character used to signal Xon. Only used if flow control is FT_FLOW_XON_XOFF.
			//   uXoff:
			//     Character used to signal Xoff. Only used if flow control is FT_FLOW_XON_XOFF.
			// Returns:
			//     Returns FT_STATUS. FT_OK if successful, otherwise it returns an error code.
			[DllImport("FTD2XX.dll")]
			public static extern FT_STATUS FT_SetFlowControl(IntPtr ftHandle,
				UInt16 usFlowControl, Byte uXon, Byte uXoff);

			// Summary:
			//     Purges receive and transmit buffers in the device.
			// Parameters:
			//   ftHandle:
			//     Handle of the device.
			//   dwMask:
			//     Combination of FT_PURGE_RX and FT_PURGE_TX.
			// Returns:
			//     Returns FT_STATUS. FT_OK if successful, otherwise it returns an error code.
			[DllImport("FTD2XX.dll")]
			public static extern FT_STATUS FT_Purge(IntPtr ftHandle, UInt32 dwMask);

			// Summary:
			//     Sets the read and write timeouts for the device.
			// Parameters:
			//   ftHandle:
			//     Handle of the device.
			//   dwReadTimeout:
			//     Read timeout in milliseconds.
			//   dwWriteTimeout:
			//     Write timeout in milliseconds.
			// Returns:
			//     Returns FT_STATUS. FT_OK if successful, otherwise it returns an error code.
			[DllImport("FTD2XX.dll")]
			public static extern FT_STATUS FT_SetTimeouts(IntPtr ftHandle, UInt32 dwReadTimeout, UInt32 dwWriteTimeout);

			// Summary:
			//     Gets the number of bytes in the receive queue.
			// Parameters:
			//   ftHandle:
			//     Handle of the device
			//   lpdwAmountInRxQueue:
			//     Pointer to a variable of type DWORD which receives the number of bytes in
			//     the receive queue.
			// Returns:
			//     Returns FT_STATUS. FT_OK if successful, otherwise it returns an error code.
			[DllImport("FTD2XX.dll")]
			public static extern FT_STATUS FT_GetQueueStatus(IntPtr ftHandle, out UInt32 lpdwAmountInRxQueue);

			// Summary:
			//      Send a reset command to the device.
			// Parameters:
			//   ftHandle:
			//     Handle of the device.
			// Returns:
			//     Returns FT_STATUS. FT_OK if successful, otherwise it returns an error code.
			[DllImport("FTD2XX.dll")]
			public static extern FT_STATUS FT_ResetDevice(IntPtr ftHandle);

			#region Capabilities and Descriptors
			// Summary:
			//     Get the number of USB devices connected to the system.
			// Parameters:
			//   lpdwNumDevs:
			//     Pointer to a variable of type DWORD which receives the number of USB devices
			//     connected to the system.
			// Returns:
			//     Returns FT_STATUS. FT_OK if successful, otherwise it returns an error code.
			[DllImport("FTD2XX.dll")]
			public static extern FT_STATUS FT_CreateDeviceInfoList(out UInt32 lpdwNumDevs);

			// Summary:
			//     Get the Vendor ID (VID), Product ID (PID), serial number, and description
			//     of a device.
			// Parameters:
			//   dwIndex:
			//     Index of the device.
			//   lpdwFlags:
			//     Pointer to a variable of type DWORD which receives the flag of the device.
			//     Please refer to the description of FT_GetDeviceInfoList_FT_DEVICE_LIST_INFO_NODE.Flags.
			//   lpdwType:
			//     Pointer to a variable of type DWORD which receives the chip type of the
			//     device.
			//   lpdwID:
			//     Pointer to a variable of type DWORD which receives the Vendor ID (VID) and
			//     Product ID (PID) of the device. The VID is stored in the high-order word and
			//     the PID is stored in the low-order word of the variable.
			//   lpdwLocId:
			//     Pointer to a variable of type DWORD which receives the location ID of the
			//     device.
			//   pcSerialNumber:
			//     Pointer to a buffer. The serial number of the device is copied to this buffer
			//     as an ANSI string.
			//   pcDescription:
			//     Pointer to a buffer. The description of the device is copied to this buffer
			//     as an ANSI string.
			//   ftHandle:
			//     Pointer to a variable of type FT_HANDLE which receives a handle to the
			//     device. If the handle is not required, a null pointer can be passed.
			// Returns:
			//     Returns FT_STATUS. FT_OK if successful, otherwise it returns an error code.
			// Remarks:
			//     If the function is called before FT_SetVIDPID, VIDs and PIDs supported in
			//     the registry will be passed during the query.
			[DllImport("FTD2XX.dll")]
			public static extern unsafe FT_STATUS FT_GetDeviceInfoDetail(UInt32 dwIndex, out UInt32 lpdwFlags,
				out UInt32 lpdwType, out UInt32 lpdwID, out UInt32 lpdwLocId, byte* pcSerialNumber,
				byte* pcDescription, out IntPtr ftHandle);
			#endregion

			#region Skipped Methods
			[DllImport("FTD2XX.dll")]
			public static extern FT_STATUS FT_SetUSBParameters(IntPtr ftHandle,
				UInt32 dwInTransferSize, UInt32 dwOutTransferSize);
			#endregion Skipped Methods

			#region Device Specific
			[DllImport("FTD2XX.dll")]
			public static extern FT_STATUS FT_SetLatencyTimer(IntPtr ftHandle, Byte ucTimer);

			[DllImport("FTD2XX.dll")]
			public static extern FT_STATUS FT_ResetPort(IntPtr ftHandle);
			#endregion

			#region More
			/// <summary>
			/// Called from CheckStatus after an invalid handle or an I/O error.
			/// </summary>
			[DllImport("FTD2XX.dll")]
			public static extern FT_STATUS FT_Reload(UInt32 wVID, UInt32 wPID);
			#endregion
		}

		//static classs end
		#endregion

		public override bool Connected
		{
			get
			{
				// Only the handle is checked and the device is not queried, so an unplugged device
				// still reads as connected until Close clears the handle.
				return _handle != IntPtr.Zero;
			}
		}

		/// <summary>
		/// Both values are applied only in Open, so a change takes effect on the next Open.
		/// </summary>
		public uint BaudRate { get { return _ft_baud; } set { _ft_baud = value; } }
		public byte LatencyTimer { get { return _ft_latency; } set { _ft_latency = value; } }

		private string _serial;
		private IntPtr _handle;
		
		/// <summary>
		/// Name is the serial number, which Open also uses to find and open the device.
		/// </summary>
		internal UsbConnection(string serial, uint baudrate)
		{
			Name = serial;
			Descriptor = new UsbDescriptor(serial, baudrate);
			_serial = serial;
			_ft_baud = baudrate;
		}

		public override bool Open()
		{
			try
			{
				Exception ex;
				// The device list is enumerated on every Open. A serial that is not present fails
				// before any handle is taken, and ex is reported only if the enumeration itself
				// threw.
				if (!PortExists(_serial, out ex))
				{
					// this value may be null just saving some trouble
					// when we wanna log this
					if (ex != null)
						TriggerExceptionThrown(ex, ExceptionEventArgs.ExceptionType.Fatal);

					return false;
				}

				// A connection that is already open is not opened twice; Open returns false and
				// leaves it open.
				if (_handle != IntPtr.Zero)
					return false;

				if (string.IsNullOrEmpty(_serial))
					return false;

				if (NativeMethods.FT_OpenEx(_serial, FT_OPEN_BY_SERIAL_NUMBER, ref _handle) != FT_STATUS.FT_OK)
					return false;

				// Settings are applied in order: baud, latency, timeouts, then purge. Any failure
				// closes through Close(true), which skips purge and reset but still raises
				// ConnectionClosedEvent because the handle is non-zero.
				if (NativeMethods.FT_SetBaudRate(_handle, _ft_baud) != FT_STATUS.FT_OK)
				{
					// A device that is open but not set up is closed again, so Open can be retried.
					Close(true);
					return false;
				}

				if (NativeMethods.FT_SetLatencyTimer(_handle, _ft_latency) != FT_STATUS.FT_OK)
				{
					Close(true);
					return false;
				}

				// Both timeouts are milliseconds and must be non-negative to survive the uint
				// cast.
				if (NativeMethods.FT_SetTimeouts(_handle, (uint)ReceiveTimeout, (uint)SendTimeout) != FT_STATUS.FT_OK)
				{
					Close(true);
					return false;
				}

				if (NativeMethods.FT_Purge(_handle, UsbConnection.FT_PURGE_RX | UsbConnection.FT_PURGE_TX) != FT_STATUS.FT_OK)
				{
					Close(true);
					return false;
				}

				// The read thread starts only once every setting has succeeded. As a background
				// thread it does not keep the process alive.
				var thread = new Thread(ReadThread);
				thread.IsBackground = true;
				thread.Start();

				return true;
			}
			catch (Exception e)
			{
				TriggerExceptionThrown(e, ExceptionEventArgs.ExceptionType.Open);
				return false;
			}
		}

		/// <summary>
		/// Use this function to check if a status message has a serious issue
		/// We figure out if this should trigger the reload of the ported device
		/// Unfortunately you cannot unsubscribe from the events so events 
		/// generated for closed devices still get executed therefore we must
		/// check for the status codes FT_INVALID_HANDLE and FT_IO_ERROR
		/// </summary>
		private static FT_STATUS CheckStatus(FT_STATUS status)
		{
			// we got an invalid handle
			// we only get this error from a disconnected device
			// that we are trying to access try to do something
			// about it
			if (status == FT_STATUS.FT_INVALID_HANDLE ||
				status == FT_STATUS.FT_IO_ERROR)
			{
				// Finalizers are run before FT_Reload. Any exception here is swallowed, and the
				// caller always receives the original status unchanged.
				try
				{
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
					NativeMethods.FT_Reload(1027, 47801);
				}
				catch
				{
				}
			}

			return status;
		}

		public override void Close()
		{
			// The public close purges and resets the device before closing it.
			Close(false);
		}

		/// <param name="readthread">Indicates whether the close call was made on account of a 
		/// ReadThread failure in ReceiveSync or of a failed Open, and should not access the device in the purge or reset methods.</param>
		private void Close(bool readthread)
		{
			try
			{
				CancelProcess();

				// Read once, so purge, reset and close all act on the same handle. _handle is
				// cleared in finally even if a call throws, so Connected is false afterwards.
				var handle = _handle;

				if (!readthread)
				{
					NativeMethods.FT_Purge(handle, UsbConnection.FT_PURGE_RX | UsbConnection.FT_PURGE_TX);

					NativeMethods.FT_ResetDevice(handle);
				}

				// make sure that closed event doesnt get
				// triggered when trying to open an unopened
				// device
				if (handle != IntPtr.Zero)
					ConnectionClosedEvent();

				// The closed event above is raised before this call, while the handle is still
				// open.
				NativeMethods.FT_Close(handle);
			}
			catch (Exception e)
			{
				TriggerExceptionThrown(e, ExceptionEventArgs.ExceptionType.Close);
			}
			finally
			{
				_handle = IntPtr.Zero;
			}
		}

		public override unsafe ProcessError Process(Instruction instruction)
		{
			ProcessError error = ProcessError.None;

			try
			{
				PreProcess(instruction);

				try
				{
					// fixed pins the command so FT_Write gets a stable pointer. The written count
					// is discarded, so only the status decides success.
					fixed (byte* buffer = instruction.Command)
					{
						if (CheckStatus(NativeMethods.FT_Write(_handle, buffer, (uint)instruction.Command.Length, out _)) == FT_STATUS.FT_OK)
						{
							RawDataSentEvent(instruction.Command, 0, instruction.Command.Length);
						}
						else
						{
							// A failed write closes the whole connection. These early returns
							// still pass through the outer finally, so PostProcess receives
							// SendError.
							Close();
							error = ProcessError.SendError;
							return error;
						}
					}
				}
				catch(Exception e)
				{
					// A write that throws is reported and returns SendError without closing the
					// connection.
					TriggerExceptionThrown(e, ExceptionEventArgs.ExceptionType.Send);
					error = ProcessError.SendError;
					return error;
				}

				error = ReceiveWaitHelper();
			}
			catch(Exception e)
			{
				TriggerExceptionThrown(e, ExceptionEventArgs.ExceptionType.Send);
				// Failures outside the write, in PreProcess or ReceiveWaitHelper, map to
				// ReceiveError.
				error = ProcessError.ReceiveError;
			}
			finally { PostProcess(error); }

			return error;
		}

		public override unsafe bool SendPacket(byte[] data, int offset, int count)
		{
			try
			{
				byte[] buffer;
				// FT_Write reads from the start of the pinned array, so a shorter count is first
				// copied into an array of its own.
				if (data.Length == count)
				{
					buffer = data;
				}
				else
				{
					buffer = new byte[count];
					Buffer.BlockCopy(data, offset, buffer, 0, count);
				}

				fixed (byte* buf = buffer)
				{
					if (CheckStatus(NativeMethods.FT_Write(_handle, buf, (uint)buffer.Length, out _)) == FT_STATUS.FT_OK)
					{
						RawDataSentEvent(buffer, buffer == data ? offset : 0, count);
						return true;
					}
				}
			}
			catch (Exception e)
			{
				TriggerExceptionThrown(e, ExceptionEventArgs.ExceptionType.Send);
			}

			// Reached on a failed write or any exception. The connection is closed before false is
			// returned.
			Close();
			return false;
		}

		/// <summary>
		/// Exact, case-sensitive match on the serial number. A failed enumeration returns false
		/// with ex set.
		/// </summary>
		public static bool PortExists(string serial, out Exception ex)
		{
			var portList = GetDeviceList(out ex);
			if (portList != null)
			{
				foreach (var fti in portList)
					if (string.Equals(fti.SerialNumber, serial))
						return true;
			}

			return false;
		}

		/// <summary>
		/// Three outcomes: one entry per device (empty when there are none), an empty array when
		/// FT_CreateDeviceInfoList fails, or null with ex set when an exception is thrown.
		/// </summary>
		public static IList<FT_DeviceInfo> GetDeviceList(out Exception ex)
		{
			ex = null;
			try
			{
                // Forces pending finalizers to run before the driver is asked to build its device
                // list.
                GC.Collect();
                GC.WaitForPendingFinalizers();

				uint devices;
				var status = NativeMethods.FT_CreateDeviceInfoList(out devices);
				if (status == FT_STATUS.FT_OK)
				{
					var list = new FT_DeviceInfo[devices];
					for (uint i = 0; i < devices; i++)
					{
						GetDeviceInfo(i, out list[i]);
					}
					return list;
				}
			}
			catch (Exception e)
			{
				ex = e;
				return null;
			}

			return new FT_DeviceInfo[0];
		}

		private static unsafe FT_STATUS GetDeviceInfo(uint index, out FT_DeviceInfo info)
		{
			// Fixed 16-byte serial and 64-byte description buffers on the stack, read back as
			// zero-terminated strings.
			var serial = stackalloc byte[16];
			var desc = stackalloc byte[64];

			var status = NativeMethods.FT_GetDeviceInfoDetail(
				index, out info.Flags, out info.Type,
				out info.Id, out info.Location, serial, desc, out info.Handle);

			info.SerialNumber = Convert(serial);
			info.Description = Convert(desc);
			return status;
		}

		private static unsafe string Convert(byte* pbuffer)
		{
			var sb = new StringBuilder();
			// Stops at the first zero byte. Each byte becomes one char, so bytes 0x80 to 0xFF map
			// to U+0080 to U+00FF.
			while (*pbuffer != 0)
			{
				sb.Append((char)*pbuffer++);
			}
			return sb.ToString();
		}
	}

	public struct FT_DeviceInfo
	{
		public uint Type;
		public uint Flags;
		/// <summary>
		/// Vendor ID sits in the high word and product ID in the low word, so Id &gt;&gt; 16 and Id
		/// &amp; 0xFFFF split them.
		/// </summary>
		public uint Id;
		public uint Location;
		public string SerialNumber;
		public string Description;
		public IntPtr Handle;

		public override string ToString()
		{
			// Formats as description, dash, serial, so description X and serial Y give "X - Y".
			return string.Format("{0} - {1}", Description, SerialNumber);
		}
	}
}
