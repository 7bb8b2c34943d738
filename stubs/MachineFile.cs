// Reads the machine file (JSON) that describes this machine's Bluetooth hardware for the device stand-ins.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using static Torritix.TechHub.Sdk.Common.Utilities.Helpers.DeviceEnumeration;

namespace Stubs
{
    internal class MachineFile
    {
        public List<DeviceInformation> Devices { get; init; } = new();

        public RadioInfo? Radio { get; init; }

        public Dictionary<string, string> Drivers { get; init; } = new();

        public string PowerStatus { get; init; } = string.Empty;

        /// <summary>
        /// Read anew on each call: the file that STUB_MACHINE names, else machine.json beside this assembly.
        /// </summary>
        public static MachineFile Load()
        {
            string path = Environment.GetEnvironmentVariable("STUB_MACHINE")
                ?? Path.Combine(Path.GetDirectoryName(typeof(MachineFile).Assembly.Location)!, "machine.json");
            return JsonSerializer.Deserialize<MachineFile>(File.ReadAllText(path))!;
        }

        internal class RadioInfo
        {
            public ulong Address { get; init; }

            public ushort Manufacturer { get; init; }

            public int ConnectedDevices { get; init; }
        }
    }
}
