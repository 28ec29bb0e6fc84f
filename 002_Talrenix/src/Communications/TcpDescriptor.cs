/*
 * Identifies a TCP link by IP address text and port, and compares both for equality.
 */
using System;

namespace Talrenix.Communications
{
    public class TcpDescriptor : Descriptor
    {
        private string _ip;
        public string IPAddress
        {
            get { return _ip; }
            set { _ip = value; }
        }
        private int _port;
        public int Port
        {
            get { return _port; }
            set { _port = value; }
        }

        public TcpDescriptor(string ip, int port)
        {
            _ip = ip; 
            _port = port;
        }

        public override bool Equals(object obj)
        {
            TcpDescriptor d = obj as TcpDescriptor;
            if (d == null)
                return false;
            // The address is compared as exact text, so different spellings of the same address do
            // not match.
            return _ip.Equals(d.IPAddress) && _port.Equals(d.Port);
        }
    }
}
