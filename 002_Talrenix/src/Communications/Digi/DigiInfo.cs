/*
 * Turns an RCI reply document into a SystemInfo and a DeviceInfo value. The constructor walks the
 * tree depth first, handling every child before its parent. It reads the system and device_info
 * elements by position, not by child name. Both results are structs, so the properties hand out
 * copies, and any field whose element is missing or too short stays null.
 */
using System;
using System.Xml;

namespace Talrenix.Communications.Digi
{
	public class DigiInfo
	{
		private SystemInfo _si;
		private DeviceInfo _di;

		public DigiInfo(XmlDocument doc)
		{
			Parse(doc.DocumentElement);
		}

		/// <summary>
		/// Recursion covers every element in the tree, so system and device_info are found at any
		/// depth; if one appears twice, the later one in document order wins.
		/// </summary>
		private void Parse(XmlElement e)
		{
			foreach (XmlNode node in e.ChildNodes)
			{
				if (node.NodeType == XmlNodeType.Element)
					Parse(node as XmlElement);
			}

			switch (e.Name)
			{
				case "system":
					// Three children are needed, read in the order contact, location, description;
					// with two or fewer the fields stay unset.
					if (e.ChildNodes.Count <= 2) { break; }
					_si.Contact = e.ChildNodes[0].InnerText;
					_si.Location = e.ChildNodes[1].InnerText;
					_si.Description = e.ChildNodes[2].InnerText;
					break;

				case "device_info":
					// At least seven children are needed, taken in order from index 0 (MAC
					// address) to index 6 (firmware); shorter elements are ignored.
					if (e.ChildNodes.Count > 6)
					{
						_di.MacAddress = e.ChildNodes[0].InnerText;
						_di.Product = e.ChildNodes[1].InnerText;
						_di.Company = e.ChildNodes[2].InnerText;
						_di.VendorId = e.ChildNodes[3].InnerText;
						_di.Boot = e.ChildNodes[4].InnerText;
						_di.Post = e.ChildNodes[5].InnerText;
						_di.Firmware = e.ChildNodes[6].InnerText;
					}
					break;
			}
		}

		public SystemInfo SystemInfo { get { return _si; } }
		public DeviceInfo DeviceInfo { get { return _di; } }
	}

	public struct SystemInfo
	{
		private string _contact, _location, _description;

		public string Contact { get { return _contact; } set { _contact = value; } }
		public string Location { get { return _location; } set { _location = value; } }
		public string Description { get { return _description; } set { _description = value; } }
	}

	public struct DeviceInfo
	{
		private string _macAddress, _product, _company, _vendorId, _boot, _post, _firmware;

		public string MacAddress { get { return _macAddress; } set { _macAddress = value; } }
		public string Product { get { return _product; } set { _product = value; } }
		public string Company { get { return _company; } set { _company = value; } }
		public string VendorId { get { return _vendorId; } set { _vendorId = value; } }
		public string Boot { get { return _boot; } set { _boot = value; } }
		public string Post { get { return _post; } set { _post = value; } }
		public string Firmware { get { return _firmware; } set { _firmware = value; } }
	}
}
