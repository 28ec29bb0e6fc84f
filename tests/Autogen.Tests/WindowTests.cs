using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Talrenix.Imaging;
using Talrenix.PcControls;
using Xunit;
using Timer = System.Windows.Forms.Timer;
using TrunkListBox = Talrenix.Libraries.Talrenix.PcControls.trunk.ListBoxCustom;
using TrunkListBoxItem = Talrenix.Libraries.Talrenix.PcControls.trunk.ListBoxItem;

namespace Autogen.Tests
{
    class TestPopup : UserControl, IPopupControl
    {
        public UserControl Control { get { return this; } }
        public event EventHandler Expanded;
        public event EventHandler OtherSizeChanged;
        public bool ButtonsVisible { get; set; }
        public bool IsOtherSize { get; set; }
        public double Opacity;
        public void SetOpacity(double value) { Opacity = value; }
        public void ShowLockButton(bool fShow) { }
        public void SetProfileName(string profName) { }
        public override string ToString() { return "Site: Channel 1"; }

        public void Zoom(bool other)
        {
            IsOtherSize = other;
            OtherSizeChanged(this, EventArgs.Empty);
        }
    }

    class TestPopupSettings : IPopupSettings
    {
        public double PopupOpacity { get; set; }
        public bool UsePopup { get; set; }
        public bool ShowButtons { get; set; }
        public bool ReversePlot { get; set; }
        public bool IsDoubles { get; set; }
        public Point PopupLocation { get; set; }
        public Point PopupLocation2 { get; set; }
        public Size PopupSize { get; set; }
        public Size PopupSize2 { get; set; }
    }

    public class WindowTests
    {
        /// <summary>
        /// About reads the version of the program that runs it, so it runs in a program of its own.
        /// </summary>
        [Fact]
        public void AboutShowsVersionCopyrightAndTheGivenTexts()
        {
            var folder = Path.GetDirectoryName(typeof(AboutForm).Assembly.Location);
            var source = "using System.Windows.Forms; class About { static void Main() { " +
                "var f = new Talrenix.PcControls.AboutForm(\"Autogen.NET\", \"1.05\", true, true); f.Show(); " +
                "foreach (Control c in f.Controls) if (c.Visible) System.Console.WriteLine(c.Text); " +
                "System.Console.WriteLine(((PictureBox)f.Controls[f.Controls.Count - 1]).Image != null); } }";
            var program = Helpers.CompileProgram(Path.Combine(folder, "About.exe"), source,
                "System.Windows.Forms.dll", "System.Drawing.dll", Path.Combine(folder, "Talrenix.Communications.dll"));

            var run = new System.Diagnostics.ProcessStartInfo("mono", program) { UseShellExecute = false, RedirectStandardOutput = true };
            var lines = new List<string>();
            using (var about = System.Diagnostics.Process.Start(run))
            {
                string line;
                while ((line = about.StandardOutput.ReadLine()) != null)
                    lines.Add(line);
            }
            Assert.Contains("Autogen.NET", lines);
            Assert.Contains("Version 0.0", lines);
            Assert.Contains("© " + DateTime.Now.Year + " Copyright TALRENIX, Inc.  All rights reserved.", lines);
            Assert.Contains("Firmware: 1.05", lines);
            Assert.Contains("Interop Enabled; Interop2 Enabled", lines);
            Assert.Equal("True", lines[lines.Count - 1]);
        }

        [Fact]
        public void PopupKeepsNormalAndZoomedBoundsAndSavesWhenDisposed()
        {
            var popup = new TestPopup { Size = new Size(300, 200) };
            var settings = new TestPopupSettings { PopupOpacity = 80, ShowButtons = true, UsePopup = true,
                PopupLocation = new Point(-5, 10), PopupSize = new Size(250, 150), PopupSize2 = new Size(0, 0) };
            var form = new PopupForm(popup, settings, null);
            form.Show();
            Assert.True(form.TopMost);
            Assert.Equal("Channel 1", form.Text);
            Assert.Equal(new Point(0, 10), settings.PopupLocation);
            Assert.Equal(PopupForm.DefaultPopupSize, settings.PopupSize2);
            Assert.Equal(0.8, popup.Opacity);

            popup.Zoom(true);
            Assert.Equal("Channel 1 [zoomed]", form.Text);
            Assert.Equal(PopupForm.DefaultPopupSize, form.Size);
            form.Size = new Size(400, 300);
            typeof(Form).GetMethod("OnResizeEnd", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { EventArgs.Empty });
            Assert.Equal(new Size(400, 300), settings.PopupSize2);
            popup.Zoom(false);
            Assert.Equal(new Size(250, 150), form.Size);

            popup.ButtonsVisible = false;
            form.Dispose();
            Assert.False(settings.UsePopup);
            Assert.False(settings.ShowButtons);
            Assert.Equal(80, settings.PopupOpacity, 1);
        }

        [Fact]
        public void PerformanceListsCountersRefreshesAndCollects()
        {
            using (var form = new PerformanceForm(null, null))
            using (var timer = new Timer())
            {
                form.Show();
                var list = Helpers.Field<ListView>(form, "_listview");
                Assert.NotEmpty(list.Items);
                Assert.NotEqual("", list.Items[0].SubItems[2].Text);

                list.Items[0].SubItems[2].Text = "";
                Helpers.Field<Button>(form, "_btnRefresh").PerformClick();
                Assert.NotEqual("", list.Items[0].SubItems[2].Text);

                Helpers.Field<CheckBox>(form, "_chkAutoRefresh").Checked = true;
                Assert.True(Helpers.Field<Timer>(form, "_timer").Enabled);

                var boxes = Helpers.CloseMessageBoxes(timer, "Yes");
                var collections = GC.CollectionCount(GC.MaxGeneration);
                Helpers.Field<Button>(form, "_btnGarbage").PerformClick();
                Assert.Single(boxes);
                Assert.True(GC.CollectionCount(GC.MaxGeneration) > collections);
            }
        }

        [Fact]
        public void OwnerDrawnItemsShowTheirColourAndTheSelectedOneYellow()
        {
            var boxes = new ListBox[] { new ListBoxCustom(), new TrunkListBox() };
            boxes[0].Items.Add(new ListBoxItem("2101", "10.0.0.5", Color.Red));
            boxes[1].Items.Add(new TrunkListBoxItem("2101", "10.0.0.5", Color.Red));
            // Items made without a colour are drawn in the box's own text colour.
            boxes[0].Items.Add(new ListBoxItem(new NetworkAdapterAssignment(IPAddress.Loopback, "lo", "loopback"), "2101", "10.0.0.6", "00204A000001"));
            boxes[1].Items.Add(new TrunkListBoxItem("127.0.0.1", "lo", "2101", "10.0.0.6", "00204A000001"));
            foreach (var box in boxes)
            {
                Assert.Equal(DrawMode.OwnerDrawFixed, box.DrawMode);
                foreach (var state in new[] { DrawItemState.None, DrawItemState.Selected })
                    using (var bitmap = new Bitmap(200, 20))
                    using (var g = Graphics.FromImage(bitmap))
                    {
                        var draw = box.GetType().GetMethod("OnDrawItem", BindingFlags.NonPublic | BindingFlags.Instance);
                        draw.Invoke(box, new object[] { new DrawItemEventArgs(g, box.Font, new Rectangle(0, 0, 200, 20), 0, state) });
                        var colour = state == DrawItemState.None ? Color.Red : Color.Yellow;
                        Assert.True(HasColour(bitmap, colour), box.GetType().FullName + " " + state);

                        if (state != DrawItemState.None)
                            continue;
                        g.Clear(Color.White);
                        draw.Invoke(box, new object[] { new DrawItemEventArgs(g, box.Font, new Rectangle(0, 0, 200, 20), 1, DrawItemState.None, box.ForeColor, Color.White) });
                        Assert.True(HasColour(bitmap, box.ForeColor), box.GetType().FullName + " without a colour");
                    }
                box.Dispose();
            }
        }

        static bool HasColour(Bitmap bitmap, Color colour)
        {
            for (int x = 0; x < bitmap.Width; x++)
                for (int y = 0; y < bitmap.Height; y++)
                    if (bitmap.GetPixel(x, y).ToArgb() == colour.ToArgb())
                        return true;
            return false;
        }

        [Fact]
        public void WebConfigOpensAndNavigatesToTheGivenAddress()
        {
            using (var form = new Talrenix.Libraries.Talrenix.PcControls.trunk.FormWebConfig("127.0.0.1/config"))
            {
                form.Show();
                Application.DoEvents();
                Application.DoEvents();
                Assert.Equal("http://127.0.0.1/config", ((ToolStripTextBox)Helpers.Field<ToolStripTextBox>(form, "_tbUrl")).Text);
            }
        }
        [Fact]
        public void UpdaterReadsTheServersChangelogAndStartsTheInstaller()
        {
            var port = Helpers.FreePort();
            var http = Helpers.Serve("http://127.0.0.1:" + port + "/updates/", context =>
            {
                var body = System.Text.Encoding.UTF8.GetBytes("1.2.0.0\nFixed the baud rate\nAdded USB\n");
                context.Response.OutputStream.Write(body, 0, body.Length);
            });

            UpdaterEventArgs result = null;
            var done = new AutoResetEvent(false);
            EventHandler<UpdaterEventArgs> onInfo = (s, e) => { result = e; done.Set(); };
            Updater.UpdateInfoAvailable += onInfo;
            try
            {
                Updater.Initialize(IPAddress.Loopback, "http://127.0.0.1:" + port + "/updates", "user", "secret");
                Assert.True(Updater.CheckForUpdates("1.1.0.0"));
                Assert.True(done.WaitOne(5000));
                Assert.Equal(-1, result.Compare);
                Assert.Equal("1.2.0.0", result.Version2);
                Assert.Equal(new[] { "Fixed the baud rate", "Added USB" }, result.Changes);

                Assert.True(Updater.CheckForUpdates("1.2.0.0"));
                Assert.True(done.WaitOne(5000));
                Assert.Equal(0, result.Compare);

                http.Close();
                Assert.True(Updater.CheckForUpdates("1.1.0.0"));
                Assert.True(done.WaitOne(5000));
                Assert.IsType<WebException>(result.Exception);
            }
            finally
            {
                Updater.UpdateInfoAvailable -= onInfo;
            }

            // The installer is started from a copy, with this process's id and the program's path.
            var folder = Helpers.NewFolder();
            Helpers.CompileProgram(Path.Combine(folder, "AutoUpdate.exe"),
                "class Update { static void Main(string[] a) { System.IO.File.WriteAllText(\"args.txt\", string.Join(\" \", a)); } }");
            Environment.CurrentDirectory = folder;
            Updater.StartInstaller("Autogen.NET.exe");
            var args = Path.Combine(folder, "args.txt");
            for (int i = 0; i < 100 && !File.Exists(args); i++)
                Thread.Sleep(100);
            Assert.Equal(System.Diagnostics.Process.GetCurrentProcess().Id + " Autogen.NET.exe", File.ReadAllText(args));
        }

        [Fact]
        public void ImagingRotatesReplacesColoursMapsPointsAndDisposes()
        {
            using (var original = new Bitmap(3, 2))
            {
                original.SetPixel(0, 0, Color.Red);
                original.SetPixel(2, 1, Color.Blue);
                using (var turned = ImagingOps.RotateBitmap(original))
                using (var fast = ImagingOps.RotateUnsafe(original))
                {
                    Assert.Equal(new Size(2, 3), turned.Size);
                    Assert.Equal(Color.Red.ToArgb(), turned.GetPixel(0, 2).ToArgb());
                    Assert.Equal(Color.Blue.ToArgb(), turned.GetPixel(1, 0).ToArgb());
                    for (int x = 0; x < 2; x++)
                        for (int y = 0; y < 3; y++)
                            Assert.Equal(turned.GetPixel(x, y).ToArgb(), fast.GetPixel(x, y).ToArgb());
                }

                ImagingOps.ReplaceColor(original, Color.Red, Color.Green);
                Assert.Equal(Color.Green.ToArgb(), original.GetPixel(0, 0).ToArgb());
                Assert.Equal(Color.Blue.ToArgb(), original.GetPixel(2, 1).ToArgb());
                Assert.Equal(0, original.GetPixel(1, 0).ToArgb());
            }

            using (var form = new Form())
            {
                var panel = new Panel { Location = new Point(10, 20), Size = new Size(50, 50) };
                form.Controls.Add(panel);
                form.Show();
                Assert.Equal(new[] { new Point(0, 0), new Point(5, 5) }, ImagingOps.GetClientPoints(panel, new[] { new Point(10, 20), new Point(15, 25) }));
            }

            Assert.Same(ImagingOps.BottomRight, ImagingOps.BottomRight);
            Assert.Equal(StringAlignment.Far, ImagingOps.BottomRight.Alignment);
            Assert.Equal(StringAlignment.Near, ImagingOps.TopLeft.LineAlignment);
            Assert.Equal(StringAlignment.Center, ImagingOps.MiddleCenter.Alignment);

            var holder = new Holder();
            ImagingOps.Disposer(holder);
            Assert.True(holder.Shown.Disposed && holder.Hidden.Disposed);
        }

        class Part : IDisposable
        {
            public bool Disposed;

            public void Dispose() { Disposed = true; }
        }

        class Holder
        {
            public Part Shown = new Part();
            Part _hidden = new Part();

            public Part Hidden { get { return _hidden; } }
        }
    }
}
