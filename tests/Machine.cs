/*
 * Writes a JSON machine description with the given devices, radio, a driver table and AC power to
 * a temp file, then sets STUB_MACHINE to that file's path. Tests sharing this collection run one
 * after another because the variable is process-wide.
 */
using System;
using System.IO;
using System.Text.Json;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Plugins;
using Xunit;

namespace BluetoothPlugin.Tests
{
    /// <summary>
    /// Tests that point STUB_MACHINE at a machine file of their own: never run at once.
    /// </summary>
    [CollectionDefinition(Name)]
    public class Machine
    {
        /// <summary>
        /// The collection attribute above takes this name, and tests join it by the same string.
        /// </summary>
        public const string Name = "Machine file";

        public const string Usb = @"USB\VID_8087&PID_0026\5&1A2B3C4D&0&10";

        public static readonly object Radio = new { Address = 0x0011AABBCCDDUL, Manufacturer = 2, ConnectedDevices = 0 };

        /// <summary>
        /// Only the id, service and problem code vary; hardware ID and class GUID stay fixed.
        /// </summary>
        public static object Device(string deviceId, string service, int problemCode = 0) => new
        {
            DeviceId = deviceId,
            HardwareIds = new[] { @"USB\VID_8087&PID_0026&REV_0002" },
            ClassGuid = "{E0CBF06C-CD8B-4647-BB8A-263B43F0F974}",
            Service = service,
            ProblemCode = problemCode,
        };

        /// <summary>
        /// Writes the machine file and points the stand-ins at it.
        /// </summary>
        public static void Use(object? radio, params object[] devices)
        {
            // A new GUID per call gives each call its own file.
            string path = Path.Combine(Path.GetTempPath(), $"machine-{Guid.NewGuid()}.json");
            File.WriteAllText(path, JsonSerializer.Serialize(new
            {
                Devices = devices,
                Radio = radio,
                Drivers = new { BTHUSB = "Bluetooth Radio USB Driver" },
                PowerStatus = "AC",
            }));
            // This is set only after the file is fully written.
            Environment.SetEnvironmentVariable("STUB_MACHINE", path);
        }

        public static BluetoothDiagnostic Plugin() => new(new Agent());

        private class Agent : IAgent
        {
        }
    }
}
