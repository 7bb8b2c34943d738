/*
 * Checks item ids, telemetry and the remote-session check of the plug-in against described
 * machines. Only the USB adapter with service BTHUSB is expected to give an id and a telemetry
 * record, while the usbccgp and BTHENUM devices give none. Support is tested against child
 * processes started with and without a SESSIONNAME.
 */
using System.Diagnostics;
using System.Threading;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.TelemetryData;
using Xunit;

namespace BluetoothPlugin.Tests
{
    [Collection(Machine.Name)]
    public class BluetoothRetrieverTests
    {
        [Fact]
        public void ItemIdsTelemetryAndSupportComeFromTheMachine()
        {
            Machine.Use(Machine.Radio,
                Machine.Device(Machine.Usb, "BTHUSB"),
                Machine.Device(@"USB\VID_0A12&PID_0001\6&1", "usbccgp"),
                Machine.Device(@"BTHENUM\{0000110B}\7&2", "BTHUSB"));
            var plugin = Machine.Plugin();

            Assert.Equal(new[] { "Bluetooth_" + Machine.Usb }, plugin.GetItemIds(BluetoothDiagnosticInfo.Guid));

            var telemetry = Assert.Single(plugin.CollectData(CancellationToken.None));
            var info = Assert.IsType<BluetoothDeviceInfo>(telemetry.Data);
            // These values come from Machine.Usb and Machine.Radio as the test helper describes
            // them.
            Assert.Equal(("8087", "0026", "00:11:AA:BB:CC:DD"), (info.VendorId, info.ProductId, info.MacAddress));
            // The radio is found but has no connected device.
            Assert.Equal((false, true), (info.RadioOn, info.RadioConnected));
            // The driver name is looked up in the machine's driver table by the device's service,
            // here BTHUSB.
            Assert.Equal("Bluetooth Radio USB Driver", info.DriverName);
            Assert.Equal(new[] { "BluetoothPort" }, info.Capability);
            Assert.True(telemetry.IsTestable);

            using Process remote = Sleeper("RDP-Tcp#0");
            using Process local = Sleeper(null);
            // "RDP-Tcp#0" starts with "RDP-", so that process counts as a remote session and
            // diagnostics are unsupported there.
            Assert.False(plugin.IsCommodityDiagnosticsSupported(remote.Id));
            Assert.True(plugin.IsCommodityDiagnosticsSupported(local.Id));
            // Disposing a Process does not end it, so both sleepers are killed here rather than
            // left running for their 30 seconds.
            remote.Kill();
            local.Kill();
        }

        [Fact]
        public void NoUsbAdapterGivesNoIdsAndNoTelemetry()
        {
            Machine.Use(Machine.Radio, Machine.Device(@"BTHENUM\{0000110B}\7&2", "BTHUSB"));
            var plugin = Machine.Plugin();

            // With no qualifying adapter, the ids are null rather than an empty list.
            Assert.Null(plugin.GetItemIds(BluetoothDiagnosticInfo.Guid));
            Assert.Empty(plugin.CollectData(CancellationToken.None));
        }

        private static Process Sleeper(string? sessionName)
        {
            ProcessStartInfo start = new("sleep", "30");
            // The child inherits this process's environment, so any SESSIONNAME of the test runner
            // is dropped and set only when asked for.
            start.Environment.Remove("SESSIONNAME");
            if (sessionName is not null)
            {
                start.Environment["SESSIONNAME"] = sessionName;
            }

            return Process.Start(start)!;
        }
    }
}
