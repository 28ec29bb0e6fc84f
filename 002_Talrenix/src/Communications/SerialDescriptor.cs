/*
 * Identifies a serial link by port name and baud rate, comparing both, so connections can be
 * matched by equal settings.
 */
using System;
using System.IO.Ports;

namespace Talrenix.Communications
{
    public class SerialDescriptor : Descriptor
    {
        private string _com;
        public string ComPort
        {
            get { return _com; }
            set { _com = value; }
        }
        private SerialBaudRate _br;
        public SerialBaudRate BaudRate
        {
            get { return _br; }
            set { _br = value; }
        }

        public SerialDescriptor(string comport, SerialBaudRate baudrate)
        {
            _com = comport;
            _br = baudrate;
        }

        public override bool Equals(object obj)
        {
            SerialDescriptor d = obj as SerialDescriptor;
            if (d == null)
                return false;
            // Port names are compared with ordinal string equality, which is case-sensitive. A
            // null port name throws here.
            return _com.Equals(d.ComPort) && _br.Equals(d.BaudRate);
        }
    }
}
