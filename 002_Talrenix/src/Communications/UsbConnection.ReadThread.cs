using System;
using System.Threading;

namespace Talrenix.Communications
{
	public partial class UsbConnection
	{
		/// <summary>
		/// Runs while the device handle that Open set stays open: polls the receive queue, reads
		/// what is there and hands it to the buffer delegates. A failed read closes the connection
		/// without touching the device again.
		/// </summary>
		private unsafe void ReadThread()
		{
			IntPtr handle = _handle;
			byte[] buffer = new byte[4096];

			while (handle != IntPtr.Zero && _handle == handle)
			{
				uint queued, read = 0;
				FT_STATUS status = NativeMethods.FT_GetQueueStatus(handle, out queued);

				if (status == FT_STATUS.FT_OK && queued > 0)
				{
					fixed (byte* p = buffer)
						status = NativeMethods.FT_Read(handle, p, Math.Min(queued, (uint)buffer.Length), out read);
				}

				if (_handle != handle)
					return;

				if (CheckStatus(status) != FT_STATUS.FT_OK)
				{
					Close(true);
					return;
				}

				if (read > 0)
				{
					byte[] data = new byte[read];
					Buffer.BlockCopy(buffer, 0, data, 0, data.Length);
					TriggerBufferDelegates(data, 0, data.Length);
				}
				else
				{
					Thread.Sleep(1);
				}
			}
		}
	}
}
