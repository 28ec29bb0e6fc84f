/*
 * Reads an XML file into a list of CfmBaudrate objects, one for each Bauds element, holding the
 * bootloader version, firmware version and USB and serial baud rates as raw strings. Parse scans
 * for Bauds start tags and hands the shared reader to ParseBauds, which reads that element's
 * children and returns at its end tag, so the outer scan resumes after each block.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Talrenix.Autogen {
    /// <summary>
    /// Lightweight class that holds the baudrate information.
    /// </summary>
    public class CfmBaudrate {

        public string BootloadVer { get; set; }
        public string FirmwareVer { get; set; }
        public string BaudrateUSB { get; set; }
        public string BaudrateCOM { get; set; }

        /// <summary>
        /// Results keep file order; a block whose reading throws is left out and scanning goes on,
        /// and a file with no Bauds element gives an empty list.
        /// </summary>
        internal static IList<CfmBaudrate> Parse(string filepath) {
            List<CfmBaudrate> cfmbaudrates = new List<CfmBaudrate>();
            using (XmlTextReader r = new XmlTextReader(filepath)) {
                // A null resolver keeps the reader from fetching external DTDs or entities named
                // in the file.
                r.XmlResolver = null;
                while (r.Read()) {
                    if (r.NodeType == XmlNodeType.Element) {
                        if (r.Name == Tags.Bauds) {
                            try {
                                cfmbaudrates.Add(ParseBauds(r));
                            } catch {
                                // Do nothing.
                            }
                        }
                    }
                }
            }
            return cfmbaudrates;
        }

        private static CfmBaudrate ParseBauds(XmlTextReader r) {
            CfmBaudrate b = new CfmBaudrate();
            string name = null;
            while (r.Read()) {
                if (r.NodeType == XmlNodeType.Element) {
                    // Only the last opened element name is kept, so each Text node goes to the
                    // innermost element; unknown names fall to default, and a repeated element
                    // overwrites the earlier value.
                    name = r.Name;
                }
                if (r.NodeType == XmlNodeType.EndElement && String.Equals(r.Name, Tags.Bauds)) break;
                if (r.NodeType == XmlNodeType.Text) {
                    switch (name) {
                        case Tags.Bootloader:
                            b.BootloadVer = r.Value;
                            break;
                        case Tags.FirmVer:
                            b.FirmwareVer = r.Value;
                            break;
                        case Tags.USB:
                            b.BaudrateUSB = r.Value;
                            break;
                        case Tags.Serial:
                            b.BaudrateCOM = r.Value;
                            break;
                        default:
                            break;
                    }
                }

            }
            return b;
        }

        private static class Tags {
            public const string Bauds = "Bauds";
            public const string Bootloader = "Bootloader";
            public const string FirmVer = "FirmVer";
            public const string Serial = "Serial";
            public const string USB = "USB";
        }
    }

}
