// Stands in for the SDK's Windows device helpers (SetupAPI enumeration, WMI, power status), over the machine file.
using System;
using System.Collections.Generic;
using System.Linq;
using Stubs;

namespace Torritix.TechHub.Sdk.Common.Utilities.Helpers
{
    public static class DeviceEnumeration
    {
        /// <summary>
        /// Adds each device of the machine file whose class Guid is classGuid (case ignored).
        /// </summary>
        public static void GetAllDevInfoForClassGuid(string classGuid, List<DeviceInformation> devices)
        {
            devices.AddRange(MachineFile.Load().Devices.Where(d => string.Equals(d.ClassGuid, classGuid, StringComparison.OrdinalIgnoreCase)));
        }

        public class DeviceInformation
        {
            public string DeviceId { get; init; } = string.Empty;

            public string[] HardwareIds { get; init; } = Array.Empty<string>();

            public string ClassGuid { get; init; } = string.Empty;

            public string Description { get; init; } = string.Empty;

            public string Manufacturer { get; init; } = string.Empty;

            public string? Service { get; init; }

            public string DriverVersion { get; init; } = string.Empty;

            public DateTime DriverDate { get; init; }

            public string DriverProvider { get; init; } = string.Empty;

            public string InfFile { get; init; } = string.Empty;

            public string Location { get; init; } = string.Empty;

            public int ProblemCode { get; init; }
        }
    }

    public static class WmiQueryHelper
    {
        /// <summary>
        /// The name of the system driver of that service, null when the machine has none.
        /// </summary>
        public static string? QuerySystemDriverProperty(string service)
        {
            return MachineFile.Load().Drivers.GetValueOrDefault(service);
        }
    }

    public static class PowerStatusHelper
    {
        public static string GetCurrentPowerStatus()
        {
            return MachineFile.Load().PowerStatus;
        }
    }
}
