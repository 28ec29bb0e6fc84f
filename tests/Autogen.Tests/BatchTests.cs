using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Talrenix.Communications;
using Xunit;

namespace Autogen.Tests
{
    /// <summary>
    /// A listener on 127.0.0.1 that echoes what it gets after a delay, or stays silent.
    /// </summary>
    sealed class EchoListener : IDisposable
    {
        readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);

        public EchoListener(int delay, bool silent = false)
        {
            _listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var client = _listener.AcceptSocket();
                        new Thread(() =>
                        {
                            var buffer = new byte[4096];
                            int n;
                            try
                            {
                                while ((n = client.Receive(buffer)) > 0)
                                {
                                    Thread.Sleep(delay);
                                    if (!silent)
                                        client.Send(buffer, n, SocketFlags.None);
                                }
                            }
                            catch (SocketException) { }
                        }) { IsBackground = true }.Start();
                    }
                }
                catch (SocketException) { }
            }) { IsBackground = true }.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)_listener.LocalEndpoint).Port; }
        }

        public TcpConnection Connect()
        {
            var conn = ConnectionFactory.CreateTcpConnection(IPAddress.Loopback, Port);
            conn.BufferHandler = (sender, e) => Bytes(e);
            return conn;
        }

        static IEnumerable<object> Bytes(BufferEventArgs e)
        {
            for (int i = e.Offset; i < e.Count; i++)
                yield return e.Bytes[i];
        }

        public void Dispose()
        {
            _listener.Stop();
        }
    }

    class TestLog : Logging
    {
        public readonly List<object> Logged = new List<object>();

        public TestLog(Connection c) : base("log", c) { }

        protected override void OnObjectParsed(object sender, object o)
        {
            lock (Logged) Logged.Add(o);
        }

        public override void Dispose() { }
    }

    public class BatchTests
    {
        /// <summary>
        /// An instruction that completes when its reply, gathered in its Tag, ends with its text.
        /// </summary>
        static Instruction Expect(string text)
        {
            var reply = new StringBuilder();
            return new Instruction((s, e) => reply.Append((char)(byte)e.Object).ToString().EndsWith(text))
            {
                Command = CommOps.GetBytes(text),
                Tag = reply
            };
        }

        [Fact]
        public void BatchIsMatchedWhenEndProcessWaitsFirst()
        {
            using (var listener = new EchoListener(300))
            using (var conn = listener.Connect())
            {
                Assert.True(conn.Open());
                // The worker spaces its sends, so EndProcess surely waits before it does.
                conn.AsyncWait = 100;
                ProcessError error = ProcessError.UnknownError;
                var called = new ManualResetEvent(false);
                var result = conn.BeginProcess(ar => { error = ((InstructionAsyncResult)ar).Error; called.Set(); }, Expect("one\r"), Expect("two\r"));
                var done = conn.EndProcess(result, 5000);
                Assert.True(called.WaitOne(5000));
                Assert.Equal(ProcessError.None, error);
                Assert.Equal("one\rtwo\r", ((StringBuilder)done[0].Tag).ToString());
            }
        }

        [Fact]
        public void BatchWithoutReplyTimesOut()
        {
            using (var listener = new EchoListener(0, true))
            using (var conn = listener.Connect())
            {
                Assert.True(conn.Open());
                conn.ReceiveTimeout = 300;
                var error = ProcessError.None;
                var called = new ManualResetEvent(false);
                conn.BeginProcess(ar => { error = ((InstructionAsyncResult)ar).Error; called.Set(); }, Expect("one\r"));
                Assert.True(called.WaitOne(5000));
                Assert.Equal(ProcessError.ReceiveTimeout, error);
            }
        }

        [Fact]
        public void InstructionCollectionGathersSeveralReplies()
        {
            using (var listener = new EchoListener(0))
            using (var conn = listener.Connect())
            {
                var line = new StringBuilder();
                InstructionCollection lines = null;
                lines = new InstructionCollection((s, e) =>
                {
                    var c = (char)(byte)e.Object;
                    if (c != '\r') { line.Append(c); return false; }
                    lines.AddString(line.ToString());
                    line.Clear();
                    return lines.Count == 3;
                });
                lines.Command = CommOps.GetBytes("a\rbb\rccc\r");
                Assert.True(conn.Open());
                Assert.Equal(ProcessError.None, conn.Process(lines));
                Assert.Equal(new[] { "a", "bb", "ccc" }, new[] { lines.GetString(0), lines.GetString(1), lines.GetString(2) });
                Assert.Equal(3, new List<byte[]>(lines).Count);
            }
        }

        [Fact]
        public void ExecutorRunsABatchOnItsLinksWithTemporaryTimeouts()
        {
            using (var listener = new EchoListener(0))
            using (var executor = new SingleExecutor())
            {
                Assert.Throws<ArgumentNullException>(() => executor.Execute(Expect("x\r")));

                var conn = listener.Connect();
                Assert.True(conn.Open());
                var parsed = new List<object>();
                executor.ObjectParsed += (s, o) => { lock (parsed) parsed.Add(o); };
                Assert.True(executor.Attach(conn));
                conn.ReceiveTimeout = 1234;

                var first = Expect("one\r");
                Assert.True(executor.Execute(100, 2000, first, Expect("two\r")));
                Assert.Equal(ProcessError.None, first.Status);
                Assert.Equal(1234, conn.ReceiveTimeout);
                Assert.Equal(8, parsed.Count);

                executor.Detach(conn);
                Assert.Equal(0, executor.Count);
                Assert.False(conn.Connected);

                var links = new[] { listener.Connect(), listener.Connect() };
                Assert.True(executor.Attach(links));
                executor.Clear();
                Assert.False(links[0].Connected || links[1].Connected);
            }
        }

        [Fact]
        public void LoggingFollowsStartPauseResumeAndStop()
        {
            using (var listener = new EchoListener(0))
            using (var conn = listener.Connect())
            {
                Assert.True(conn.Open());
                var log = new TestLog(conn);
                var states = new List<LogState>();
                log.StateChanged += (s, state) => states.Add(state);

                log.Start();
                Assert.Equal(ProcessError.None, conn.Process(Expect("ab\r")));
                log.Pause();
                Assert.Equal(ProcessError.None, conn.Process(Expect("cd\r")));
                log.Resume();
                log.Pause();
                Assert.Equal(ProcessError.None, conn.Process(Expect("ef\r")));
                log.Resume();
                Assert.Equal(ProcessError.None, conn.Process(Expect("gh\r")));
                log.Pause();
                log.Stop();

                // Process may return before a reply's last byte is logged, so only letters count.
                Assert.Equal("abgh", string.Concat(log.Logged.ConvertAll(o => (char)(byte)o)).Replace("\r", ""));
                Assert.Equal("Start Pause Resume Pause Resume Pause Stop", string.Join(" ", states));
            }
        }

        [Fact]
        public void PortPollerReportsAnFtdiDeviceThatAppears()
        {
            var counts = new List<int>();
            PortPoller.PortPollEventHandler onChange = (com, usb) => { lock (counts) counts.Add(usb.Count); };
            PortPoller.PortsChanged += onChange;
            PortPoller.CheckSerialPortAvailable = false;
            PortPoller.PollInterval = 100;
            try
            {
                Environment.SetEnvironmentVariable("FTD2XX_DEVICES", "FTP=1");

                PortPoller.Start(1);
                for (int i = 0; i < 50 && counts.Count < 1; i++)
                    Thread.Sleep(100);
                using (var device = new EchoListener(0))
                {
                    Environment.SetEnvironmentVariable("FTD2XX_DEVICES", "FTP=" + device.Port);
                    for (int i = 0; i < 50 && counts.Count < 2; i++)
                        Thread.Sleep(100);
                    PortPoller.Stop();
                }
                lock (counts)
                    Assert.Equal(new[] { 0, 1 }, counts);

                // Started again while polling, only the new thread polls on.
                var threads = new HashSet<int>();
                PortPoller.PredicateHandler = () => { lock (threads) threads.Add(Thread.CurrentThread.ManagedThreadId); return true; };
                PortPoller.Start(0);
                Thread.Sleep(300);
                PortPoller.Start(0);
                Thread.Sleep(300);
                lock (threads) threads.Clear();
                Thread.Sleep(500);
                lock (threads) Assert.Single(threads);
            }
            finally
            {
                PortPoller.Stop();
                PortPoller.PortsChanged -= onChange;
            }
        }

        [Fact]
        public void ChecksumsFollowTheTextRule()
        {
            Assert.Equal('#', Instruction.GetChecksum("AB"));
            var frame = CommOps.GetBytes("\u0002UG" + Instruction.GetChecksum("\u0002UG") + "\r");
            Assert.True(Connection.DefaultTextChecksum(frame));
            Assert.True(Connection.DefaultBinaryChecksum(frame));
            Assert.True(Connection.DefaultTextChecksum(CommOps.GetString(frame)));
            frame[1] = (byte)'X';
            Assert.False(Connection.DefaultTextChecksum(frame));
            Assert.True(CommOps.Contains(ProcessError.ReceiveTimeout | ProcessError.SendError, ProcessError.ReceiveTimeout | ProcessError.SendError | ProcessError.Cancelled));
            Assert.False(CommOps.Contains(ProcessError.ReceiveTimeout | ProcessError.SendError, ProcessError.SendError));
        }
    }
}
