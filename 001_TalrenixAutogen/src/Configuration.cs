/*
 * Holds one named set of connection settings (framing characters, start and expert commands, baud
 * rate, receive timeout, TCP port, USB latency and optional flags) and loads a list of them from
 * an XML file. Parse walks the file for config elements and lets ParseConfig fill a fresh
 * instance, whose defaults are overridden by each child element it recognises. Equals and Clone
 * both work by reflection over every private instance field, so a field added later takes part in
 * both without further code.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Reflection;

namespace Talrenix.Autogen {
    public class Configuration : ICloneable {

        private char _stxLPA_ReadID = ':';
        /// <summary>
        /// Default start character is code 2; the stx element replaces it with a character from a
        /// decimal byte.
        /// </summary>
        private char _stx = '\u0002';
        private string _command = "UG";
        private string _expert = "";
        private string _name = "";
        private UInt32 _baud = 57600;
        private Int32 _tcpport = 2101;
        private Int32 _minrecvtimeout = 1000;
        private string _search = ".S";
        private byte _usblatencytimer = 2;
        private string _custrecvhandler;
        /// <summary>
        /// Null stands for a setting that was never given, distinct from an explicit false.
        /// </summary>
        private bool? _autodetectpower;
        private bool? _forceAutoDetect;
        private bool? _ignoreChecksum;

        public const string EXPERT_CMD = "EX";
        public const string CFM_ID_CMD = "PF001";
        public const string LPA_ID_CMD = "ID";

        public string Name {
            get { return _name; }
            set { _name = value; }
        }

        public char STX {
            get { return _stx; }
            set { _stx = value; }
        }

        public char STX_LPA_ID {
            get { return _stxLPA_ReadID; }
            set { _stxLPA_ReadID = value; }
        }

        public string StartCommand {
            get { return _command; }
            set { _command = value; }
        }

        public string ExpertCommand {
            // A null or empty stored value reads back as EX, so setting "" restores that default;
            // Equals and Clone see the stored field, not this result.
            get { return String.IsNullOrEmpty(_expert) ? EXPERT_CMD : _expert; }
            set { _expert = value; }
        }

        public UInt32 BaudRate {
            get { return _baud; }
            set { _baud = value; }
        }

        public string RegexPattern {
            get { return _search; }
            set { _search = value; }
        }

        public Int32 MinimumReceiveTimeout {
            get { return _minrecvtimeout; }
            set { _minrecvtimeout = value; }
        }

        public string CustomReceiveHandler {
            get { return _custrecvhandler; }
            set { _custrecvhandler = value; }
        }

        public byte UsbLatencyTimer {
            get { return _usblatencytimer; }
            set { _usblatencytimer = value; }
        }

        public Int32 TcpPort {
            get { return _tcpport; }
            set { _tcpport = value; }
        }

        public bool? AutoDetectPower {
            get { return _autodetectpower; }
            set { _autodetectpower = value; }
        }

        public bool? ForceAutoDetectPower {
            get { return _forceAutoDetect; }
            set { _forceAutoDetect = value; }
        }

        public bool? IgnoreChecksum {
            get { return _ignoreChecksum; }
            set { _ignoreChecksum = value; }
        }

        public override bool Equals(object obj) {
            if (!(obj is Configuration)) return false;
            else {
                // Every private instance field is compared with Object.Equals, which also compares
                // the boxed char, numeric and nullable values; for example, two configs that
                // differ only in TcpPort, 2101 against 2102, are unequal.
                FieldInfo[] fields = typeof(Configuration).GetFields(BindingFlags.NonPublic | BindingFlags.Instance);
                foreach (FieldInfo field in fields) {
                    if (!Object.Equals(field.GetValue(this), field.GetValue(obj))) return false;
                }
            }
            return true;
        }

        public override int GetHashCode() {
            return base.GetHashCode();
        }

        /// <summary>
        /// Clones the configuration. Needed here since we want a deep copy and the default clone method is shallow.
        /// </summary>
        /// <returns>A deep copy of the configuration.</returns>
        public object Clone() {
            Configuration config = new Configuration();
            // Starts from a default instance and overwrites each private field with this one's
            // value; every field is a value type or a string, which cannot change in place, so the
            // copy shares no mutable state with the original.
            FieldInfo[] fields = typeof(Configuration).GetFields(BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (FieldInfo field in fields) {
                field.SetValue(config, field.GetValue(this));
            }
            return config;
        }

        public override string ToString() {
            return _name;
        }

        #region XML

        private static class Tags {
            public const string Config = "config";
            public const string Name = "name";
            public const string STX = "stx";
            public const string StartCommand = "startcmd";
            public const string IgnoreChecksum = "ignorechecksum";
            public const string ExpertCommand = "expertcmd";
            public const string BaudRate = "baudrate";
            public const string RegexPattern = "regexpattern";
            public const string MinimumReceiveTimeout = "minrcvtimeout";
            public const string CustomReceiveHandler = "customrcvhandler";
            public const string TcpPort = "tcpport";
            public const string AutoDetectPower = "autopower";
            public static class Usb {
                public const string Name = "usb";
                public const string LatencyTimer = "latencytimer";
            }
        }

        public static IList<Configuration> Parse(string filepath) {
            // Configs come back in file order; one whose ParseConfig throws, for example on an
            // unparsable number, is left out and reading continues from wherever the reader
            // stopped inside that block.
            List<Configuration> configs= new List<Configuration>();
            using (XmlTextReader r = new XmlTextReader(filepath)) {
                // A null resolver keeps the reader from fetching external DTDs or entities named
                // in the file.
                r.XmlResolver = null;
                while (r.Read()) {
                    if (r.NodeType == XmlNodeType.Element) {
                        if(r.Name == "config") {
                            try {
                                configs.Add(ParseConfig(r));
                            } catch {
                                // Continue parsing.
                            }
                        }
                    }
                }
            }
            return configs;
        }

        private static Configuration ParseConfig(XmlTextReader r) {
            // Elements absent from the block leave the defaults set in the field initialisers.
            Configuration c = new Configuration();
            string name = null;
            while (r.Read()) {
                if (r.NodeType == XmlNodeType.Element) {
                    // Only the latest element name is kept, so text is matched by its innermost
                    // element alone; latencytimer is read wherever it appears, inside usb or not,
                    // and text in an unknown element is ignored.
                    name = r.Name;
                }
                // Stopping at the closing config tag lets the caller's loop resume after this
                // block; a duplicate child element overwrites the earlier value.
                if (r.NodeType == XmlNodeType.EndElement && String.Equals(r.Name, "config")) break;
                if(r.NodeType == XmlNodeType.Text) {
                    switch(name) {
                        case Tags.Name:
                            c.Name = r.Value;
                            break;
                        case Tags.STX:
                            c.STX = (char)Byte.Parse(r.Value);
                            break;
                        case Tags.IgnoreChecksum:
                            // Boolean.Parse accepts True or False in any letter case with
                            // surrounding spaces; other text throws.
                            c.IgnoreChecksum = Boolean.Parse(r.Value);
                            break;
                        case Tags.StartCommand:
                            c.StartCommand = r.Value;
                            break;
                        case Tags.ExpertCommand:
                            c.ExpertCommand = r.Value;
                            break;
                        case Tags.BaudRate:
                            // Text such as "-1" throws OverflowException, dropping this config.
                            c.BaudRate = UInt32.Parse(r.Value);
                            break;
                        case Tags.RegexPattern:
                            c.RegexPattern = r.Value;
                            break;
                        case Tags.MinimumReceiveTimeout:
                            c.MinimumReceiveTimeout = Int32.Parse(r.Value);
                            break;
                        case Tags.CustomReceiveHandler:
                            c.CustomReceiveHandler = r.Value;
                            break;
                        case Tags.TcpPort:
                            c.TcpPort = Int32.Parse(r.Value);
                            break;
                        case Tags.Usb.LatencyTimer:
                            // Only 0 to 255 parse; larger values throw.
                            c.UsbLatencyTimer = Byte.Parse(r.Value);
                            break;
                        case Tags.AutoDetectPower:
                            c.AutoDetectPower = Boolean.Parse(r.Value);
                            break;
                        default:
                            break;
                    }
                }
            }
            return c;
        }

        #endregion
    }

}
