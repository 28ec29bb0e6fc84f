/*
 * Object model for XmlSerializer that produces rci_request documents. The set and query roots
 * differ only in wrapping the same DigiXmlSettings tree in set_setting or query_setting. Each
 * settings class starts with default field values, so a freshly built DigiXmlSetConfig serializes
 * to a complete request without further setup. DigiXml keeps the element names as constants and
 * converts booleans to the device's "on"/"off" text.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace Talrenix.Communications.Digi
{
	public abstract class DigiXmlBaseConfig
	{
		/// <summary>
		/// Serialized as the version attribute on rci_request, matching the "1.1" used by the
		/// hand-built requests in DigiConfig.
		/// </summary>
		[XmlAttribute("version")]
		public string Version = "1.1";
	}

	/// <summary>
	/// Serializes as rci_request containing set_setting, for example rci_request version="1.1"
	/// holding set_setting, then boot and the other groups.
	/// </summary>
	[XmlRoot("rci_request")]
	public class DigiXmlSetConfig : DigiXmlBaseConfig
	{
		[XmlElement("set_setting")]
		public DigiXmlSettings Settings = new DigiXmlSettings();
	}

	/// <summary>
	/// Same layout as DigiXmlSetConfig, but the settings are wrapped in query_setting.
	/// </summary>
	[XmlRoot("rci_request")]
	public class DigiXmlQueryConfig : DigiXmlBaseConfig
	{
		[XmlElement("query_setting")]
		public DigiXmlSettings Settings = new DigiXmlSettings();
	}

	/// <summary>
	/// Every group is created up front, so each one is written even if untouched; the serializer
	/// writes them in field order: boot, profile, serial, tcp_server, addp, tcp_serial, host.
	/// </summary>
	public class DigiXmlSettings
	{
		[XmlElement("boot")]
		public DigiXmlSettingsBoot Boot = new DigiXmlSettingsBoot();

		[XmlElement("profile")]
		public DigiXmlSettingsProfile Profile = new DigiXmlSettingsProfile();

		[XmlElement("serial")]
		public DigiXmlSettingsSerial Serial = new DigiXmlSettingsSerial();

		/// <summary>
		/// The C# name Ethernet maps to the tcp_server element.
		/// </summary>
		[XmlElement("tcp_server")]
		public DigiXmlSettingsEthernet Ethernet = new DigiXmlSettingsEthernet();

		[XmlElement("addp")]
		public DigiXmlSettingsDiscovery Discovery = new DigiXmlSettingsDiscovery();

		[XmlElement("tcp_serial")]
		public DigiXmlSettingsTcpSerial TcpSerial = new DigiXmlSettingsTcpSerial();

		[XmlElement("host")]
		public DigiXmlHostSettings Host = new DigiXmlHostSettings();
	}

	public class DigiXmlSettingsBoot
	{
		/// <summary>
		/// Defaults to dhcp "on" and static "off"; the address fields start null and are then left
		/// out of the output.
		/// </summary>
		[XmlElement("dhcp")]
		public string Dhcp = DigiXml.ValueOf(true);

		[XmlElement("static")]
		public string Static = DigiXml.ValueOf(false);

		[XmlElement("ip")]
		public string IPAddress;

		[XmlElement("subnet")]
		public string Subnet;

		[XmlElement("gateway")]
		public string Gateway;
	}

	public class DigiXmlHostSettings
	{
		/// <summary>
		/// Null by default, which serializes the host group as an empty element with no name child.
		/// </summary>
		[XmlElement("name")]
		public string Hostname;
	}

	public class DigiXmlSettingsProfile
	{
		[XmlElement("profile_type")]
		public string ProfileType = "tcp_sockets";
	}

	/// <summary>
	/// Defaults give 57600 baud, 8 data bits, 1 stop bit, no flow control, and pre and post delays
	/// of 0.
	/// </summary>
	public class DigiXmlSettingsSerial
	{
		[XmlElement("baud")]
		public int BaudRate = 57600;

		[XmlElement("databits")]
		public int DataBits = 8;

		[XmlElement("stopbits")]
		public int StopBits = 1;

		[XmlElement("flowcontrol")]
		public string FlowControl = "none";

		[XmlElement("desc")]
		public string Description = "CFM4000";

		[XmlElement("rtsflow")]
		public string RtsFlow = DigiXml.ValueOf(false);

		[XmlElement("predelay")]
		public int PreDelay;

		[XmlElement("postdelay")]
		public int PostDelay;

		[XmlElement("rciserial")]
		public string RciSerial = DigiXml.ValueOf(true);

		[XmlElement("bitgap")]
		public int BitGap = 10;
	}

	/// <summary>
	/// Defaults to state "on" with port 2101.
	/// </summary>
	public class DigiXmlSettingsEthernet
	{
		[XmlElement("state")]
		public string State = DigiXml.ValueOf(true);

		[XmlElement("port")]
		public int Port = 2101;
	}

	/// <summary>
	/// Defaults to state "on" with port 2362.
	/// </summary>
	public class DigiXmlSettingsDiscovery
	{
		[XmlElement("state")]
		public string State = DigiXml.ValueOf(true);

		[XmlElement("port")]
		public int Port = 2362;
	}

	public class DigiXmlSettingsTcpSerial
	{
		[XmlElement("idle_timeout")]
		public int IdleTimeout = 120;
	}

	/// <summary>
	/// These constants repeat the element names used in the XmlElement attributes above, for code
	/// that reads or builds nodes by name.
	/// </summary>
	public static class DigiXml
	{
		public const string Version = "version";
		public const string Request = "rci_request";
		public const string SetConfig = "set_setting";
		public const string QueryConfig = "query_setting";

		/// <summary>
		/// True gives "on" and false gives "off", the same text used in the boolean-like fields
		/// above.
		/// </summary>
		public static string ValueOf(bool value) { return (value) ? "on" : "off"; }
		/// <summary>
		/// Matches only the exact lowercase text, so "ON" or "1" compares false against both true
		/// and false; svalue must not be null.
		/// </summary>
		public static bool Equals(string svalue, bool bvalue) { return (bvalue) ? svalue.Equals("on") : svalue.Equals("off"); }

		public static class Boot
		{
			public const string Name = "boot";
			public const string Dhcp = "dhcp";
			public const string Static = "static";
			public const string IPAddress = "ip";
			public const string Subnet = "subnet";
			public const string Gateway = "gateway";
		}

		public static class Common
		{
			public const string State = "state";
			public const string Port = "port";
		}

		public static class Discovery
		{
			public const string Name = "addp";
			public const string IdleTimeout = "idle_timeout";
		}

		public static class Host
		{
			public const string Name = "host";
			public const string Hostname = "name";
		}

		public static class Profile
		{
			public const string Name = "profile";
			public const string ProfileType = "profile_type";
		}

		public static class Serial
		{
			public const string Name = "serial";
			public const string BaudRate = "baud";
			public const string DataBits = "databits";
			public const string StopBits = "stopbits";
			public const string FlowControl = "flowcontrol";
			public const string Description = "desc";
			public const string RtsFlow = "rtsflow";
			public const string PreDelay = "predelay";
			public const string PostDelay = "postdelay";
			public const string RciSerial = "rciserial";
			public const string BitGap = "bitgap";
		}

		public static class TcpSerial
		{
			public const string Name = "tcp_serial";
		}

		public static class TcpServer
		{
			public const string Name = "tcp_server";
		}
	}
}
