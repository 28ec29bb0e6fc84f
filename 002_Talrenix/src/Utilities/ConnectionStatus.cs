namespace Talrenix.Utilities
{
    /// <summary>
    /// Reports connection status between the signal conditioning device and the Probe Communicator (eg. TCP).
    /// </summary>
    public enum ConnectError
    {
        /// <summary>
        /// None is declared first and so has value 0, which is also the value of an unassigned
        /// ConnectError field.
        /// </summary>
        None,
        InvalidConnection,
        AlreadyInUse,
        InvalidPort,
        InvalidId,
        FatalNeedRestart
    }
    /// <summary>
    /// Reports the ConnectionStatus between the PC and the signal conditioning device (eg. TCP)
    /// </summary>
    public enum ConnectionState
    {
        /// <summary>
        /// The PC is not connected to the signal conditioning device.
        /// </summary>
        Disconnected,
        /// <summary>
        /// The connection to the signal conditioning device is successful.
        /// </summary>
        EstablishSuccess,
        /// <summary>
        /// The connection to the signal conditioning device is failed.
        /// </summary>
        EstablishFailure,
        /// <summary>
        /// The initialization is completed.
        /// </summary>
        Initialize,
        /// <summary>
        /// Successfully request the port (USB/UART/TCP) connection.
        /// </summary>
        OpenSuccess,
        /// <summary>
        /// Failed to open the port (USB/UART/TCP) connection.
        /// </summary>
        OpenFailure
    }
}
