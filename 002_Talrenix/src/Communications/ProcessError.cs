using System;
namespace Talrenix.Communications
{
    /// <summary>
    /// Represents error codes that can come from processing</summary>
    /// <remarks>
    /// These options can be bit-wise combined to pass multiple errors in one call, if needed. 
    /// This enumeration is decorated with the System.FlagsAttribute. 
    /// </remarks>
    [Flags]
    public enum ProcessError
    {
        /// <summary>
        /// No error.
        /// </summary>
        None=0x00000000,
        /// <summary>
        /// An error occurred when receiving communications.
        /// </summary>
        ReceiveError=0x00000001,
        /// <summary>
        /// An error occurred when sending communications.
        /// </summary>
        SendError=0x00000002,
        /// <summary>
        /// Receive communications timed out.
        /// </summary>
        ReceiveTimeout=0x00000004,
        /// <summary>
        /// Send communications timed out.
        /// </summary>
        SendTimeout=0x00000008,
        /// <summary>
        /// The process was terminated before completion.
        /// </summary>
        Cancelled=0x00000010,
        /// <summary>
        /// The USB disconnected.
        /// </summary>
        DisconnectedUsb=0x00000020,
        /// <summary>
        /// An unknown error has occurred.  If a fatalException, it will cause a program exit request and reboot of the operating system.
        /// </summary>
        UnknownError=0x00000040,
        /// <summary>
        /// An unknown error has occurred and the program has to be restarted. This is called a fatal exception, and will cause a program exit request and reboot of the operating system.
        /// </summary>
        FatalException=0x00000080
    }
}
