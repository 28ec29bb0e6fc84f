/*
 * Supplies the rows and the list box used to show network adapters and devices as text.
 * NetworkAdapterAssignment and ListBoxItem each build their row text in ToString as a fixed-width
 * IP column followed by a name or a MAC. ListBoxCustom takes over drawing and paints each
 * ListBoxItem by calling that ToString with the item's own colour. Entries of any other type get
 * only a background.
 */
using System;

using System.Windows.Forms;
using System.Net;
using System.Drawing;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Talrenix.Libraries.Talrenix.PcControls.trunk
{
    public class NetworkAdapterAssignment
    {
        #region Properties
        public IPAddress IPAddr { get; set; }

        public string AdapterName { get; set; }

        public string Description { get; set; }

        public NetworkAdapterAssignment(IPAddress ipAddress, string name, string description)
        {
            IPAddr = ipAddress; AdapterName = name; Description = description;
        }

        public override string ToString()
        {
            if (IPAddr == null)
                return "";
            return string.Format("{0,-16} - {1}", IPAddr.ToString(), AdapterName);
        }


        #endregion
    }

    public class ListBoxItem
    {
        public enum Status
        {
            /// <summary>
            /// Zero is the enum default, so a new item's IpStatus reads Avaliable until it is set.
            /// </summary>
            Avaliable = 0,
            IsAssigned,
            ManualAssign,
            OutOfRange
        }

        #region Properties
        public NetworkAdapterAssignment NetAdapter { get; set; }

        public string AdapterIp { get; set; }

        public string AdapterName { get; set; }

        public string TcpPort { get; set; }

        public string DeviceIP { get; set; }

        public string MacAddress { get; set; }

        public Color ItemForecolor { get; set; }

        public Status IpStatus { get; set; }

        public ListBoxItem(NetworkAdapterAssignment netAdapter, string tcpPort, string deviceIP, string macAddress)
        {
            NetAdapter = netAdapter;
            TcpPort = tcpPort;
            DeviceIP = deviceIP;
            MacAddress = macAddress;
        }

        public ListBoxItem(string adapterIP, string adapterName, string tcpPort, string deviceIP, string macAddress)
        {
            AdapterIp = adapterIP; AdapterName = adapterName;
            TcpPort = tcpPort;
            DeviceIP = deviceIP;
            MacAddress = macAddress;
        }

        /// <summary>
        /// Only this constructor sets a colour; the others leave the colour empty, which draws in
        /// the list box's own text colour.
        /// </summary>
        public ListBoxItem(string tcpPort, string tcpIP, Color pColor)
        {
            this.TcpPort = tcpPort; DeviceIP = tcpIP;
            ItemForecolor = pColor;
        }

        public override string ToString()
        {
            // Uses the same 16-character column as the adapter rows, so device IPs and MAC labels
            // line up when drawn in a monospaced font.
            return string.Format("{0,-16} - MAC: {1}", DeviceIP.ToString(), MacAddress);
        }

        #endregion
    }

    public class ListBoxCustom : ListBox
    {
        #region Constructors
        public ListBoxCustom()
        {
            // Fixed owner-draw makes the control raise OnDrawItem for every row, all with one
            // shared item height. Without it the override below is never called.
            DrawMode = DrawMode.OwnerDrawFixed;
        }
        #endregion

        #region Private Methods
        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            if (this.Items.Count == 0)
                return; // No items.

            // The base call runs before the background is painted, so DrawItem handlers attached
            // to the event see an unpainted row.
            base.OnDrawItem(e);
            e.DrawBackground();

            ListBoxItem item = Items[e.Index] as ListBoxItem; // Get the current item and cast it to ListBoxItem
            if (item != null)
            {
                // An empty colour, which two of the constructors leave, falls back to the row's
                // ForeColor. The brush is disposed after each row is drawn.
                using (Brush itemBrush = new SolidBrush(item.ItemForecolor.IsEmpty ? e.ForeColor : item.ItemForecolor))
                {
                    Brush brushBack = itemBrush;
                    // Selected rows draw their text in yellow over the selection background
                    // painted by DrawBackground, replacing the item colour.
                    if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
                        brushBack = Brushes.Yellow;
                    e.Graphics.DrawString(item.ToString(), this.Font, brushBack, e.Bounds.X, e.Bounds.Y);
                }
            }
        }
        #endregion
    }
}
