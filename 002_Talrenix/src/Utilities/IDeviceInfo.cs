/*
 * Declares a read-only contract exposing device identity details: type codes, protocol version,
 * channel count, firmware and identifiers.
 */
namespace Talrenix.Utilities
{
    public interface IDeviceInfo
    {
        char ProductType { get; }

        int MonitorType { get; }

        int ProtocolVersion { get; }

        int ActiveChannels { get; }

        string FirmwareVersion { get; }

        string SerialNumber { get; }

        string MacAddress { get; }
    }
}
