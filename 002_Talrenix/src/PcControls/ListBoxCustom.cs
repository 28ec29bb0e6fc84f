using System;
using System.Drawing;
using System.Windows.Forms;

namespace Talrenix.PcControls
{
    /// <summary>
    /// Contains extra data used by list box.
    /// </summary>
    public class ListBoxItem
    {

        public enum Status
        {
            Avaliable = 0,
            IsAssigned,
            OutOfRange
        }

        #region Properties
        /// <summary>
        /// Network Adapter reference if not null
        /// </summary>
        public NetworkAdapterAssignment NetAdapter { get; set; }

        /// <summary>
        /// Destination port 
        /// </summary>
        public string TcpPort { get; set; }

        /// <summary>
        /// IP of display device.
        /// </summary>
        public string IPAddress { get; set; }

        /// <summary>
        /// Stores 12 hex char. Used for MAC address of display device.
        /// </summary>
        public string MacAddress { get; set; }

        /// <summary>
        /// Item display color.
        /// </summary>
        public System.Drawing.Color ItemForecolor { get; set; }

        /// <summary>
        /// Set only from outside; nothing here reads it.
        /// </summary>
        public Status IpStatus { get; set; }
        #endregion //Properties

        /// <summary>
        /// Constructor used to create Network Lookup dialog box.
        /// </summary>
        public ListBoxItem(NetworkAdapterAssignment netAdapter, string tcpPort, string tcpIP, string macAddress)
        {
            // ItemForecolor stays empty here, so the item is drawn in the list box's text colour.
            NetAdapter = netAdapter;
            TcpPort = tcpPort;
            IPAddress = tcpIP;
            MacAddress = macAddress;
        }

        /// <summary>
        /// Constructor injects colors of IP in container.
        /// </summary>
        public ListBoxItem(string tcpPort, string tcpIP, System.Drawing.Color pColor)
        {
            // This constructor leaves NetAdapter null, so ToString shows the address alone.
            TcpPort = tcpPort;
            IPAddress = tcpIP;
            ItemForecolor = pColor;
        }

        /// <summary>
        /// Converts the object to a displayable string.
        /// </summary>
        /// <returns>Formated string "IP Address - MAC: MAC Address"</returns>
        public override string ToString()
        {
            // Without an adapter only the address is shown, with no MAC part.
            if (NetAdapter == null)
                return IPAddress.ToString();

            // Same 16 character left padding as the adapter text, so addresses line up in one
            // column.
            return string.Format("{0,-16} - MAC: {1}", IPAddress.ToString(), MacAddress);
        }

    }

    /// <summary>
    /// Custom Format listbox
    /// </summary>
    public class ListBoxCustom : ListBox
    {

        /// <summary>
        /// Constructor for custom list box
        /// </summary>
        public ListBoxCustom() 
        { 
            DrawMode = DrawMode.OwnerDrawFixed; 
        }
        
        /// <summary>
        /// Runs per visible item because the constructor sets owner draw; the box shows nothing
        /// unless this draws it.
        /// </summary>
        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            // If nothing in box do not do anything
            if (Items.Count == 0)
                return;

            // Items that are not ListBoxItem get only the background, so their text is not drawn.
            ListBoxItem item = null;
            base.OnDrawItem(e);

            e.DrawBackground();
            // Find the object and cast as a list box item.
            item = Items[e.Index] as ListBoxItem;

            // Find the item object that we hide behind the visible line.
            if (item != null)
            {
                // Find spot to draw the color and text.
                
                
                using (Brush itemBrush = new SolidBrush(item.ItemForecolor.IsEmpty ? e.ForeColor : item.ItemForecolor))
                {
                    Brush brush = itemBrush;

                    // If selected.. set text color.
                    if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
                    {
                        // The selected item is drawn in yellow over the selection background,
                        // ignoring the item's own colour.
                        brush = Brushes.Yellow;
                    }
                    e.Graphics.DrawString(item.ToString(), Font, brush, e.Bounds.X, e.Bounds.Y);
                }
            }
        }
    }
}
