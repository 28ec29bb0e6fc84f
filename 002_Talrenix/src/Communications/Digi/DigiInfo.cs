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
					if (e.ChildNodes.Count <= 2) { break; }
					_si.Contact = e.ChildNodes[0].InnerText;
					_si.Location = e.ChildNodes[1].InnerText;
					_si.Description = e.ChildNodes[2].InnerText;
					break;

				case "device_info":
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
		private string _1, _2, _3;

		public string Contact { get { return _1; } set { _1 = value; } }
		public string Location { get { return _2; } set { _2 = value; } }
		public string Description { get { return _3; } set { _3 = value; } }
	}

	public struct DeviceInfo
	{
		private string _1, _2, _3, _4, _5, _6, _7;

		public string MacAddress { get { return _1; } set { _1 = value; } }
		public string Product { get { return _2; } set { _2 = value; } }
		public string Company { get { return _3; } set { _3 = value; } }
		public string VendorId { get { return _4; } set { _4 = value; } }
		public string Boot { get { return _5; } set { _5 = value; } }
		public string Post { get { return _6; } set { _6 = value; } }
		public string Firmware { get { return _7; } set { _7 = value; } }
	}
}
