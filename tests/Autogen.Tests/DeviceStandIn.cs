using System;
using System.Diagnostics;

namespace Autogen.Tests
{
    /// <summary>
    /// Runs stubs/device.py on a free TCP port of 127.0.0.1 for one test.
    /// </summary>
    sealed class DeviceStandIn : IDisposable
    {
        readonly Process _process;

        public int Port { get; private set; }

        public DeviceStandIn(string options = "")
        {
            Port = Helpers.FreePort();

            var info = new ProcessStartInfo("python3", "-u " + Helpers.Data("data/device.py") + " --port " + Port + " " + options);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            _process = Process.Start(info);
            _process.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            _process.Kill();
            _process.Dispose();
        }
    }
}
