using System.Net;
namespace Talrenix.PcControls
{
    /// <summary>
    /// Stores a NIC, it's IP address, NIC Device GUID and Name
    /// </summary>
    public class NetworkAdapterAssignment
    {
                // An IPv4 or 6 type address.
        #region Properties
        public IPAddress IPAddr { get; set; }
        public string AdapterName { get; set; }
        public string Description { get; set; }
        #endregion //Properties

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ipAddress">IP address of NIC</param>
        /// <param name="name">FriendlyName of the Net. Conn.</param>
        /// <param name="description">NIC Device GUID</param>
        public NetworkAdapterAssignment(IPAddress ipAddress, string name, string description)
        {
            // Values are stored as given; null is accepted for each.
            IPAddr = ipAddress;
            AdapterName = name;
            Description = description;
        }

        /// <summary>
        /// Converts the object to a displayable string.
        /// </summary>
        /// <returns>Formated string "IP Address - Network Description"</returns>
        public override string ToString()
        {
            // With no address there is nothing to show, so an empty line is returned.
            if (IPAddr == null)
                return "";
            
            return string.Format("{0,-16} - {1}", IPAddr.ToString(), AdapterName);
        }

    }
}
