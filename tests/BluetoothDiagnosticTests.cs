/*
 * Runs the plug-in's diagnostic method against described machines and checks both its returned
 * results and the progress updates it reports. Each test first sets the machine, then calls
 * RunTestAsync. That helper finds the marked method as the host does and collects every update
 * into _updates through Recorder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.TechHub.DiagnosticResults;
using Torritix.TechHub.Plugins;
using UIEngine;
using Xunit;

namespace BluetoothPlugin.Tests
{
    [Collection(Machine.Name)]
    public class BluetoothDiagnosticTests
    {
        /// <summary>
        /// This device gets problem code 10 below, so it counts as installed but with a driver
        /// error.
        /// </summary>
        private const string Broken = @"USB\VID_8087&PID_0029\5&2";

        /// <summary>
        /// xUnit makes a new instance for each test, so the list starts empty in every test.
        /// </summary>
        private readonly List<ProgressUpdate> _updates = new();

        [Fact]
        public async Task EachInstalledAdapterIsScannedWithProgress()
        {
            Machine.Use(Machine.Radio, Machine.Device(Machine.Usb, "BTHUSB"), Machine.Device(Broken, "BTHUSB", problemCode: 10));

            // Ids are ordered broken, then absent, then good. The first two updates are therefore
            // expected to be DriverError and DeviceNotFound, and only the good adapter yields a
            // result.
            var results = await RunTestAsync("Bluetooth_" + Broken, @"Bluetooth_USB\VID_0000&PID_0000\9", "Bluetooth_" + Machine.Usb);

            var result = Assert.Single(results);
            Assert.Equal("Bluetooth_" + Machine.Usb, result.ItemId);
            Assert.True(result.Data.OverallResult.Result);
            Assert.Equal(new[] { ResultType.DriverError, ResultType.DeviceNotFound }, _updates.Take(2).Select(u => u.Result));
            // An update strictly between 0 and 100 can only come from the scan's own progress, not
            // from the completed no-device or driver-error updates, which always carry 100.
            Assert.Contains(_updates, u => u.Result == ResultType.Running && u.Progress is > 0 and < 100);
            Assert.Equal(100, _updates.Last().OverallProgress);
        }

        [Fact]
        public async Task AnAdapterWithoutARadioFails()
        {
            // With no radio, the UI engine stub records NO_RADIO and reports FAILED, which maps to
            // ResultType.Failed.
            Machine.Use(null, Machine.Device(Machine.Usb, "BTHUSB"));

            var result = Assert.Single(await RunTestAsync("Bluetooth_" + Machine.Usb));

            Assert.False(result.Data.OverallResult.Result);
            Assert.Equal(ResultType.Failed, _updates.Last().Result);
        }

        /// <summary>
        /// Runs the method marked [DiagnosticMethod], found as the host finds it.
        /// </summary>
        private Task<List<DiagnosticsDatatypeItem<BluetoothDiagnosticResult>>> RunTestAsync(params string[] itemIds)
        {
            // Only non-public methods are searched, unlike the host, so this finds the test only
            // while it stays non-public.
            MethodInfo test = typeof(BluetoothDiagnostic).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic)
                .Single(m => m.IsDefined(typeof(DiagnosticMethodAttribute)));
            BluetoothDiagnosticArguments arguments = new() { AppProcessId = Environment.ProcessId, UiEngineInterfaceProxy = new uiEngineServerInterfaces() };
            object?[] parameters = { itemIds.ToList(), arguments, new Recorder(_updates), CancellationToken.None };
            // The cast throws InvalidCastException if the test's return type changes.
            return (Task<List<DiagnosticsDatatypeItem<BluetoothDiagnosticResult>>>)test.Invoke(Machine.Plugin(), parameters)!;
        }

        /// <summary>
        /// Recorder adds into the test's own list, in the order the updates arrive.
        /// </summary>
        private class Recorder : IProgress<ProgressUpdate>
        {
            private readonly List<ProgressUpdate> _updates;

            public Recorder(List<ProgressUpdate> updates)
            {
                _updates = updates;
            }

            public void Report(ProgressUpdate update) => _updates.Add(update);
        }
    }
}
