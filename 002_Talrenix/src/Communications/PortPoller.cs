using System;
using System.Collections.Generic;
using System.Threading;
using System.IO.Ports;

namespace Talrenix.Communications
{
    /// <summary>Provides access to the serial port polling system.</summary>
    public static class PortPoller
    {

        /// <summary>Contains method signature for port polling result handling.</summary>
        /// <param name="comports">Contains an array of strings.</param>
        /// <param name="usbports">Contains an array of devices.</param>
        public delegate void PortPollEventHandler(IList<string> comports, IList<FT_DeviceInfo> usbports);

        /// <summary>Describes a custom function which returns a boolean instruction on whether to attempt to collect search results.</summary>
        public delegate bool Predicate();
        /// <summary>
        /// While this is null, every poll cycle runs. When it returns false, the count resets so
        /// that the next allowed poll always raises PortsChanged.
        /// </summary>
        private static Predicate _handler = null;

        /// <summary>Raised when Port Polling detects changes in the state of the serial connections.</summary>
        public static event PortPollEventHandler PortsChanged;
       

        #region Property Members

        private static bool _running = false;

        private static int _count = 0;

        private static Thread _thread;



        /// <summary>Starts the polling thread, checking for port changes on a set interval.</summary>
        /// <param name="factor">A factor which delays the initial polling thread by a factor of the value of the <see cref="PollInterval"/> property.</param>
        public static void Start(double factor)
        {
            // Stop only clears the flag. An earlier thread ends at its next loop check, since it is
            // no longer the current one, but can still poll once more alongside the new thread.
            Stop();
            _running = true;
            // A count of -1 can never equal a real count, so the first CheckForChanges after Start
            // always raises PortsChanged.
            _count = -1;
            var thread = _thread = new Thread(PollThread);
            thread.IsBackground = true;
            thread.Priority = ThreadPriority.Lowest;
            thread.Start(factor);
        }

        /// <summary>Stops the port polling thread.</summary>
        public static void Stop()
        {
            _running = false;
        }
        private static bool _checkUSB = true; // set to false for linux implementation

        /// <summary>Controls whether or not the serial port polling engine checks USB-serial interfaces. Default value is true.</summary>
        public static bool CheckForUSBAvaliable
        {
            get { return _checkUSB; }
            set { _checkUSB = value; }
        }

        /// <summary>Gets a value indicating whether the polling thread is running or not.</summary>
        public static bool IsRunning
        {
            get { return _running; }
        }

        private static int _interval = 2000;

        /// <summary>Gets or sets the interval in milliseconds between serial port polling attempts.  Default value is 2000 milliseconds.</summary>
        public static int PollInterval
        {
            get { return _interval; }
            set { _interval = value; }
        }
        private static bool _checkopen = true;
        /// <summary>Controls whether or not the serial port polling system checks to see if a port is opened prior to polling. Default value is true.</summary>
        public static bool CheckSerialPortAvailable
        {
            get { return _checkopen; }
            set { _checkopen = value; }
        }

        /// <summary>Gets or sets the handler used to determine if gathering the certain search attempts is valid.</summary>
        public static Predicate PredicateHandler
        {
            get { return _handler; }
            set { _handler = value; }
        }


        /// <summary>Causes the polling engine to force a re-discovery of serial port nodes in the system.</summary>
        public static void ResetCount()
        {
            _count = -1;
        }

        #endregion
        #region Action Members

        private static void PollThread(object factor)
        {

            // initiate first poll to test count
            CheckForChanges();
            // The first poll runs immediately, and the factor only delays the second one. For
            // example, a factor of 0.5 with the 2000 ms interval gives a 1000 ms pause.
            Thread.Sleep((int)(PollInterval * (double)factor));

            do
            {
                bool result = true;

                if (_handler != null)
                {
                    result = _handler();
                }

                if (result)
                    CheckForChanges();
                else
                    _count = -1;

                Thread.Sleep(PollInterval);
            }
            while (_running && _thread == Thread.CurrentThread);
        }

        /// <summary>Polls the specified port for changes in serial/usb nodes.</summary>
        public static void CheckForChanges()
        {
            
            int usbCount = 0;
            int comCount = 0;
            IList<string> comports = null;
            IList<FT_DeviceInfo> usbports = null;

            try
            {
                var collect = SerialPort.GetPortNames();

                // simulate open port, return filtered collection
                if (_checkopen)
                {
                    IList<string> open = new List<string>();
                    foreach (string name in collect)
                    {
                        using (SerialPort port = new SerialPort(name))
                        {
                            try
                            {
                                // Opening a port proves it is free. A port held by this or any
                                // other process is left out, and disposing it closes it again
                                // straight away.
                                port.Open();
                                open.Add(name);
                            }
                            catch { }
                        }
                    }
                    comports = open;
                }
                else
                    comports = collect;

                comCount = comports.Count;

                if (_checkUSB)
                {
                    Exception x;
                    IList<FT_DeviceInfo> list = new List<FT_DeviceInfo>();
                    var devices = UsbConnection.GetDeviceList(out x);
                    foreach (FT_DeviceInfo f in devices)
                    {
                        // Only entries with zero flags and a serial number are reported.
                        if (f.Flags == 0 && 
                           !String.IsNullOrEmpty(f.SerialNumber))
                            list.Add(f);
                    }
                    usbports = list;
                    usbCount = usbports.Count;
                }
               

            }
            catch { } // some other things can go wrong here if port is perpetually opening

            // count differences
            finally
            {
                // Change detection compares only the total count. Swapping one port for another
                // leaves the total the same, so no event is raised.
                int count_all = comCount + usbCount;
                if (_count != count_all)
                {
                    _count = count_all;
                    // If an exception was caught above, either list may still be null when it is
                    // passed to handlers.
                    if (PortsChanged != null)
                        PortsChanged(comports, usbports);
                }
            }
        }
        #endregion
    }
}
