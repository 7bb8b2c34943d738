// Stands in for the SDK's Bluetooth telemetry record.
using System.Collections.Generic;
using Google.Protobuf.WellKnownTypes;

namespace Torritix.TechHub.TelemetryData
{
    public class BluetoothDeviceInfo
    {
        public string Name { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public string Manufacturer { get; set; } = string.Empty;

        public string HardwareIds { get; set; } = string.Empty;

        public string ClassGuid { get; set; } = string.Empty;

        public uint CompanyIdentifier { get; set; }

        public string DriverVersion { get; set; } = string.Empty;

        public string InfName { get; set; } = string.Empty;

        public string DriverProvider { get; set; } = string.Empty;

        public string VendorId { get; set; } = string.Empty;

        public string DeviceInstanceId { get; set; } = string.Empty;

        public string ProductId { get; set; } = string.Empty;

        public Timestamp? DriverDate { get; set; }

        public string? Service { get; set; }

        public string? DriverName { get; set; }

        public ulong BthPort64Address { get; set; }

        public string MacAddress { get; set; } = string.Empty;

        public string DeviceLocation { get; set; } = string.Empty;

        public bool RadioOn { get; set; }

        public bool RadioConnected { get; set; }

        public string PowerStatus { get; set; } = string.Empty;

        public List<string> Capability { get; } = new();
    }
}
