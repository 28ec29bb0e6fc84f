/*
 * Builds TCP, serial and USB connections from their addressing details, applying defaults for the
 * serial receive mode and the USB baud rate.
 */
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;

namespace Talrenix.Communications
{
    public static class ConnectionFactory
    {
        public static TcpConnection CreateTcpConnection(IPAddress ipaddress, int port)
        {
            return new TcpConnection(ipaddress, port);
        }

        /// <summary>
        /// Returns null for a null or empty port name instead of constructing a connection.
        /// </summary>
        public static SerialConnection CreateSerialConnection(string portName, SerialBaudRate baudRate, SerialConnection.ReceiveMode mode)
        {
            if (string.IsNullOrEmpty(portName))
                return null;
            return new SerialConnection(portName, baudRate, mode);
        }

        /// <summary>
        /// Creates an 8n1 serial connection using the AsynchronousRead Receive mode.
        /// </summary>
        public static SerialConnection CreateSerialConnection(string portName, SerialBaudRate baudRate)
        {
            return CreateSerialConnection(portName, baudRate, SerialConnection.ReceiveMode.AsynchronousRead);
        }

        /// <summary>
        /// Uses 115200 as the baud rate.
        /// </summary>
        public static UsbConnection CreateUsbConnection(string serial)
        {
            return CreateUsbConnection(serial, 115200);
        }

        public static UsbConnection CreateUsbConnection(string serial, uint baudRate)
        {
            return new UsbConnection(serial, baudRate);
        }
    }
}
