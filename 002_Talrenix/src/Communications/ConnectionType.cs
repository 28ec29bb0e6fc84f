/*
 * Lists the five connection kinds: serial, Ethernet, USB, server and custom.
 */
namespace Talrenix.Communications
{
	public enum ConnectionType { Serial, Ethernet, Usb, Server, Custom }
}
