/*
 * Identifies a USB link by serial number and baud rate, and compares both for equality.
 */
using System;

namespace Talrenix.Communications
{
    public class UsbDescriptor : Descriptor
    {
        private uint _br;
        private string _serial;

        public uint BaudRate    { get { return _br; } }
        public string SerialNumber    { get { return _serial; } }

        public UsbDescriptor(string serialnumber, uint baudrate)
        {
            _br = baudrate;
            _serial = serialnumber;
        }

        public override bool Equals(object obj)
        {
            UsbDescriptor d = obj as UsbDescriptor;
            if (d == null)
                return false;
            // The serial number is compared case-sensitively, and a null serial number throws
            // here.
            return _br.Equals(d.BaudRate) && _serial.Equals(d.SerialNumber);
        }
    }
}
