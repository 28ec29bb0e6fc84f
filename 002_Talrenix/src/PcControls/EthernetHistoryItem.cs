#region Using Directives

using System;

using Talrenix;
using Talrenix.Utilities;

#endregion

namespace Talrenix.PcControls {
	/// Summary description for EthernetHistoryItem.
	/// Used as items in the EthernetHistory popup
	internal class EthernetHistoryItem {
#region Variables

		/// <summary>
		/// Matches the six properties declared below.
		/// </summary>
		public const   int       PROPERTY_COUNT = 6;

		//properties
		public string AdapterIp {
			get; set;
		}

		public string AdapterName {
			get; set;
		}

		public string DeviceIp {
			get; set;
		}

		public string Port {
			get; set;
		}

		public string MacAdd {
			get; set;
		}

		public DateTime CreationDate {
			get; set;
		}

#endregion
#region Constructors

		///Initializes an Item in the list from the specified values
		public EthernetHistoryItem (string adapterIp, string adapterName, string deviceIp, string mac, string port, string creationDate) {
			AdapterIp    = adapterIp;
			AdapterName  = adapterName;
			DeviceIp     = deviceIp;
			// The constructor takes mac before port, which is the reverse of the order assigned
			// here.
			Port         = port;
			MacAdd       = mac;			
			// Parsed with the current culture. A null string or unreadable date makes construction
			// throw.
			CreationDate = DateTime.Parse(creationDate);
		}

#endregion
	} //End EthernetHistoryItem class
} //End Project namespace
