using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Talrenix.Communications;
using Talrenix.Utilities;
using Xunit;

namespace Autogen.Tests
{
    public class TestSettings : XmlSettings
    {
        public static string Folder;

        protected override void SetPaths(out string directoryPath, out string filePath)
        {
            directoryPath = Folder;
            filePath = Path.Combine(Folder, "test.config");
        }

        public string Value { get; set; }
    }

    public class TestSettingsFile : XmlSettingsFile
    {
        public double Ratio;
        public long Big;
        public short Small;
        public byte Tiny;
        public char Letter;
        public bool Flag { get; set; }
        public DayOfWeek Day;
        public string Text;

        public TestSettingsFile(string path) : base(path) { }
    }

    public class TestPreferences : IniConfigurationSource
    {
        public static readonly KeyType<int> Count = new KeyType<int>("count", 7);
        public static readonly KeyType<string> Title = new KeyType<string>("title", "none");
        public static readonly KeyType<double> Scale = new KeyType<double>("scale", 1.5);

        public TestPreferences(string path) : base(path) { }

        protected override string GetNewConfigurationName()
        {
            return "Base";
        }
    }

    class TestExporter : LogExporter
    {
        public TestExporter(Control c) : base("log", c) { }

        public override void Start()
        {
            running = true;
            new Thread(() =>
            {
                for (current = 1; current <= 3; current++)
                    ThrowEntryParsedEvent();
                running = false;
                ThrowFinishedEvent();
            }).Start();
        }

        public override void Cancel() { }
    }

    public class UtilityTests
    {
        class Named
        {
            string _name;

            public Named(string name) { _name = name; }

            public string Name { get { return _name; } }
        }

        [Fact]
        public void XmlSettingsSavesWithBackupReloadsFromItAndDeletes()
        {
            TestSettings.Folder = Helpers.NewFolder();
            var settings = new TestSettings();
            Assert.False(settings.Reload());

            var info = new ConnectionInfo(System.Net.IPAddress.Loopback, 2101);
            info.ConnType = ConnectionType.Ethernet;
            XmlSettings.SetRegistry(settings, new ConnectEventArgs(info, true));
            settings.Value = "kept";
            settings.Save();
            var file = Path.Combine(TestSettings.Folder, "test.config");
            Assert.True(File.Exists(Path.Combine(TestSettings.Folder, "copy-test.config")));

            File.WriteAllText(file, "<damaged");
            var again = new TestSettings();
            Assert.True(again.Reload());
            Assert.Equal("kept", again.Value);
            Assert.Equal("127.0.0.1", again.AC.IPAddress);
            Assert.Equal(2101, again.AC.TcpPort);
            Assert.Equal((int)ConnectionType.Ethernet, again.AC.ConnectionType);
            Assert.True(again.AC.Enabled);

            again.Delete();
            Assert.Empty(Directory.GetFiles(TestSettings.Folder));
        }

        [Fact]
        public void XmlSettingsFileReadsBackEveryMemberItWrites()
        {
            var path = Path.Combine(Helpers.NewFolder(), "prefs.xml");
            var saved = new TestSettingsFile(path) { Ratio = 0.1, Big = 5000000000, Small = 5, Tiny = 200, Letter = '7', Flag = true, Day = DayOfWeek.Friday, Text = "x" };
            saved.Save();
            var read = new TestSettingsFile(path);
            read.Reload();
            Assert.Equal(0.1, read.Ratio);
            Assert.Equal(5000000000, read.Big);
            Assert.Equal(5, read.Small);
            Assert.Equal(200, read.Tiny);
            Assert.Equal('7', read.Letter);
            Assert.True(read.Flag);
            Assert.Equal(DayOfWeek.Friday, read.Day);
            Assert.Equal("x", read.Text);
        }

        [Fact]
        public void IniPreferencesGiveDefaultsAndKeepSectionsAcrossSaves()
        {
            var path = Path.Combine(Helpers.NewFolder(), "prefs.ini");
            var prefs = new TestPreferences(path);
            Assert.Equal(7, prefs[TestPreferences.Count]);
            Assert.Equal("none", prefs[TestPreferences.Title]);
            prefs[TestPreferences.Count] = 9;
            prefs[TestPreferences.Scale] = 2.5;
            var channel = prefs.Add("Channel1");
            channel[TestPreferences.Title] = "Left";
            Assert.Null(prefs.Add("Channel1"));
            prefs.Add("Channel2");
            Assert.True(prefs.Remove("Channel2"));
            prefs.Save();

            var read = new TestPreferences(path);
            Assert.Equal(9, read[TestPreferences.Count]);
            Assert.Equal(2.5, read[TestPreferences.Scale]);
            var section = Assert.Single(read.Configurations);
            Assert.Equal("Channel1", section.Name);
            Assert.Equal("Left", section[TestPreferences.Title]);
        }

        [Fact]
        public void LanguageDatabaseIsBuiltFromCsvAndReadByCulture()
        {
            var input = Helpers.NewFolder();
            File.WriteAllLines(Path.Combine(input, "en.language"), new[] { "# texts", "ok,OK", "hello,Hello\\nworld" });
            File.WriteAllLines(Path.Combine(input, "de.language"), new[] { "ok,Gut", "hello,Hallo" });
            var output = Helpers.NewFolder();
            DbResourceManager.GenerateLanguageDatabase(output, "lang", "1.2", 3, input);
            Assert.True(File.Exists(Path.Combine(output, "lang.tdb")));

            var db = new DbResourceManager(Path.Combine(output, "lang.db"));
            Assert.Equal(1203, db.Version);
            Assert.True(db.IsReadOnly);
            Assert.Equal("Gut", db.GetString("ok", CultureInfo.GetCultureInfo("de")));
            Assert.Equal("Hello\nworld", db.GetString("hello", CultureInfo.GetCultureInfo("en")));
            Assert.Equal("missing", db.GetString("missing"));
            Assert.Equal(ResourceManager.CultureKeyNotFound, db.GetString("ok", CultureInfo.GetCultureInfo("fr")));
            db.ThrowExceptionNotFound = true;
            Assert.Throws<KeyNotFoundException>(() => db.GetString("missing"));

            var csv = new CsvResourceManager(input);
            Assert.Equal("Hallo", csv.GetString("hello", CultureInfo.GetCultureInfo("de")));
            var export = Path.Combine(output, "de.language");
            CsvResourceManager.Export(csv, CultureInfo.GetCultureInfo("de"), export);
            Assert.Contains("ok,Gut", File.ReadAllLines(export));
        }

        [Fact]
        public void XTeaAndHashUseTheCallersKey()
        {
            var secret = XTea.Encrypt("firmware 1.05", "caller key");
            Assert.Equal("firmware 1.05", XTea.Decrypt(secret, "caller key"));
            Assert.NotEqual(secret, XTea.Encrypt("firmware 1.05", "other key"));
            Assert.Null(XTea.Decrypt(XTea.Encrypt(null, "caller key"), "caller key"));

            using (var hash = new EncryptHash("app"))
            using (var other = new EncryptHash("other"))
            {
                var value = hash.Encrypt("serial", "123");
                Assert.Equal(44, value.Length);
                Assert.Equal(value, hash.Encrypt("serial\\123"));
                Assert.NotEqual(value, other.Encrypt("serial", "123"));
            }
        }

        [Fact]
        public void ResourceCounterCountsEnteredThreadsAndReleasesWaiters()
        {
            using (var counter = new ResourceCounter())
            {
                Assert.True(counter.WaitOne(0));
                counter.Enter();
                counter.Enter();
                Assert.Equal(2, counter.Count);
                Assert.False(counter.WaitOne(50));
                new Thread(() => { counter.Exit(); counter.Exit(); }).Start();
                Assert.True(counter.WaitOne(5000));
                Assert.Equal(0, counter.Count);
            }
        }

        [Fact]
        public void LogExporterRaisesItsEventsOnTheControlsThread()
        {
            using (var form = new Form())
            {
                Assert.NotEqual(IntPtr.Zero, form.Handle);
                var threads = new List<int>();
                var exporter = new TestExporter(form);
                exporter.EntryParsed += (s, e) => threads.Add(Thread.CurrentThread.ManagedThreadId);
                exporter.Finished += (s, e) => threads.Add(-exporter.CurrentIndex);
                exporter.Start();
                while (exporter.IsRunning || threads.Count < 4)
                    Application.DoEvents();
                var ui = Thread.CurrentThread.ManagedThreadId;
                Assert.Equal(new[] { ui, ui, ui, -4 }, threads);
            }
        }

        [Fact]
        public void HelpersBuildBytesCopyFieldsAndCompareKeys()
        {
            var bytes = new ByteBuilder(new byte[] { 1, 2 });
            bytes.Append(new byte[] { 9, 3, 4, 9 }, 1, 2);
            bytes.Append(5);
            Assert.Equal(new byte[] { 2, 3, 4 }, bytes.Remove(0, 1).ToBytes(0, 3));
            Assert.Equal(4, bytes.Length);

            var to = new Named(null);
            ReflectionCache.SetFields(to, new Named("copied"));
            Assert.Equal("copied", to.Name);

            Assert.Equal(new KeyType<int>("a", 1), new KeyType<int>("a", 1));
            Assert.NotEqual(new KeyType<int>("a", 1), new KeyType<int>("a", 2));
            Assert.False(new KeyType<int>("a", 1).Equals(null));
            Assert.Equal(System.Drawing.Color.FromArgb(255, 228, 172, 95), Util.Invert(Util.LogoBlue()));
            var folder = Path.Combine(Helpers.NewFolder(), "sub");
            Util.CheckDirectoryExists(Path.Combine(folder, "file.txt"));
            Assert.True(Directory.Exists(folder));
        }
    }
}
