using System;
using System.Collections.Generic;
using System.Threading;
using Talrenix.Autogen;
using Talrenix.Communications;
using System.IO;
using System.Reflection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Autogen.Tests
{
    static class Helpers
    {
        static Helpers()
        {
            // The test host is the process's executable, so the program's start-up folder is not
            // this one: load the shipped data files from here, as FormController would from there.
            Talrenix.Autogen.Autogen.LoadConfiguration(Data("autogen-profiles.xml"));
            Talrenix.Autogen.Autogen.LoadBaudrates(Data("autogen-bauds.xml"));
        }

        public static Configuration Find(string file)
        {
            return Talrenix.Autogen.Autogen.Find(file);
        }

        public static string Data(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
        }

        public static string NewFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "autogen-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Answers each request under the prefix on a thread of its own, until the listener closes.
        /// </summary>
        public static System.Net.HttpListener Serve(string prefix, Action<System.Net.HttpListenerContext> answer,
            System.Net.AuthenticationSchemes schemes = System.Net.AuthenticationSchemes.Anonymous)
        {
            var http = new System.Net.HttpListener();
            http.Prefixes.Add(prefix);
            http.AuthenticationSchemes = schemes;
            http.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var context = http.GetContext();
                        answer(context);
                        context.Response.Close();
                    }
                }
                catch (System.Net.HttpListenerException) { }
            }) { IsBackground = true }.Start();
            return http;
        }

        /// <summary>
        /// Compiles a program from the source, with System.dll and the given references.
        /// </summary>
        public static string CompileProgram(string path, string source, params string[] references)
        {
            var options = new System.CodeDom.Compiler.CompilerParameters(references, path) { GenerateExecutable = true };
            options.ReferencedAssemblies.Add("System.dll");
            Assert.False(new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(options, source).Errors.HasErrors);
            return path;
        }

        public static int FreePort()
        {
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        public static object Call(object o, string name, params object[] args)
        {
            return o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);
        }

        /// <summary>
        /// Connects as the main window does, then writes the sample firmware file to its end.
        /// </summary>
        public static FinishedEventArgs Program(ConnectionInfo info, List<string> errors, out int records, out int total, Configuration config = null)
        {
            DetachAutogenEvents();
            Talrenix.Autogen.Autogen.CF = config ?? Find("CFM35089V1_v105.S19");
            string error;
            var firmware = Talrenix.Autogen.Autogen.GenerateFirmware(Talrenix.Autogen.Autogen.CF.STX, Helpers.Data("data/CFM35089V1_v105.S19"), out error);
            Assert.Null(error);
            total = firmware.Count;

            Connection conn;
            Assert.True(Talrenix.Autogen.Autogen.ConnectHandler(new ConnectEventArgs(info, false), out conn));

            FinishedEventArgs result = null;
            int count = 0;
            var done = new ManualResetEvent(false);
            Talrenix.Autogen.Autogen.RecordProcessed += (s, e) => count = e.Index;
            Talrenix.Autogen.Autogen.ErrorCodeDetection += (s, e) => errors.Add((string)s);
            Talrenix.Autogen.Autogen.Finished += (s, e) => { result = e; done.Set(); };

            Assert.True(Talrenix.Autogen.Autogen.BeginWriting(conn, firmware));
            Assert.True(done.WaitOne(30000));
            records = count;
            return result;
        }

        /// <summary>
        /// Answers each modal box the code under test opens with the button of that text, or
        /// closes it, and gives their captions.
        /// </summary>
        public static List<string> CloseMessageBoxes(System.Windows.Forms.Timer timer, string answer = null)
        {
            var captions = new List<string>();
            timer.Interval = 200;
            timer.Tick += (s, e) =>
            {
                foreach (System.Windows.Forms.Form form in System.Windows.Forms.Application.OpenForms)
                    if (form.Modal)
                    {
                        captions.Add(form.Text);
                        foreach (System.Windows.Forms.Control c in form.Controls)
                            if (c is System.Windows.Forms.Button && c.Text == answer)
                            {
                                ((System.Windows.Forms.Button)c).PerformClick();
                                return;
                            }
                        form.Close();
                        return;
                    }
            };
            timer.Start();
            return captions;
        }

        /// <summary>
        /// Drops the handlers that windows of earlier tests left on Autogen's static events.
        /// </summary>
        public static void DetachAutogenEvents()
        {
            foreach (var f in typeof(Talrenix.Autogen.Autogen).GetFields(BindingFlags.NonPublic | BindingFlags.Static))
                if (typeof(Delegate).IsAssignableFrom(f.FieldType) && f.Name != "ResponseHandler")
                    f.SetValue(null, null);
        }
    }
}
