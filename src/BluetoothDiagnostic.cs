/*
 * Provides a Bluetooth diagnostic to the host framework. Item ids and telemetry collection go to a
 * lazily created BluetoothRetriever, and the plugin reports itself unsupported in remote sessions.
 * The diagnostic method walks the device status list, reports a progress notice for devices that
 * are not installed or have a driver error, and runs one scan test per remaining device. Each test
 * runs through the UI engine proxy that RunBluetoothTestAsync stores in a field before calling
 * RunTestAsync. It polls for a status string, maps it to a result type and reports cloned progress
 * snapshots.
 */
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.Common.DiagWrapper.Helper;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Utilities.BaseClasses;
using Torritix.TechHub.Common.Utilities.Extensions;
using Torritix.TechHub.Common.Utilities.Helpers;
using Torritix.TechHub.Common.Utilities.WindowsPlatform;
using Torritix.TechHub.DiagnosticResults;
using Torritix.TechHub.Metadata;
using Google.Protobuf.WellKnownTypes;
using System;
using UIEngine;
using Utilities;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;


namespace Torritix.TechHub.Plugins
{
    [Plugin(Id, Name, Version = Version, Description = Description)]
    public class BluetoothDiagnostic : BaseDiagnosticPlugin
    {
        private const string Id = "{262c73bc-816e-430a-9c68-85baef3f589a}";
        private const string Name = "Bluetooth Diagnostics Plugin";
        private const string LogId = "BthDiag";
        private const string Version = "1.0.0.0";
        private const string Description = "Run the Bluetooth diagnostic test";

        /// <summary>
        /// Backing field for BluetoothWrapper, which creates a BluetoothDiagWrapperHelper on first
        /// read through LazyInitializer and returns that same instance afterwards.
        /// </summary>
        private IDiagWrapperHelper? _bluetoothWrapper;
        /// <summary>
        /// Assigned from the arguments on each RunBluetoothTestAsync call; if it is null when
        /// RunTestAsync runs, the UI test is skipped and the empty status string is mapped as the
        /// result.
        /// </summary>
        private uiEngineServerInterfaces UiEngineInterfaceProxy = null!;
        private Lazy<IBluetoothRetriever> _retriever;

        private IDiagWrapperHelper BluetoothWrapper => LazyInitializer.EnsureInitialized(ref _bluetoothWrapper, () => new BluetoothDiagWrapperHelper());

        /// <summary>
        /// Shared with BluetoothRetriever, which logs it when collection or record creation fails.
        /// </summary>
        internal const string CollectErrorMessage = "Failure executing the Bluetooth Telemetry Data Collection.";
        internal const string ErrorMessage = "Failure during the Bluetooth Diagnostic.";
        /// <summary>
        /// Passed to InvokeUI as the test module name for every scan.
        /// </summary>
        internal const string IdmName = "BluetoothIDM";

        /// <summary>
        /// Enum representing the Bluetooth tests.
        /// </summary>
        private enum BluetoothTestType : int
        {
            /// <summary>
            /// Scan for BluetoothWireless
            /// </summary>
            Scan = 0
        }

        public BluetoothDiagnostic(IAgent agent) :
            base(LogId, BluetoothDiagnosticInfo.Guid)
        {
            // The retriever is built on the first GetItemIds or CollectData call; _log is already
            // set by the base constructor, which runs before this body.
            _retriever = new Lazy<IBluetoothRetriever>(() => new BluetoothRetriever(_log));
     
            _log.Verbose("Constructed BluetoothDiagnostic");
        }

        /// <summary>
        /// The diagnosticId argument is not consulted; every call returns the retriever's USB
        /// Bluetooth ids, which may be null when none are found.
        /// </summary>
        public override List<string> GetItemIds(Guid diagnosticId)
        {
            return _retriever.Value.GetValidItemIds();
        }

        /// <summary>
        /// Collects Bluetooth data.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token to cancel data collection operation.</param>
        /// <returns>Collected data as an object.</returns>
        public override List<CommodityDataCommonFormat> CollectData(CancellationToken cancellationToken)
        {
            return _retriever.Value.CollectData(cancellationToken);
        }

        /// <summary>
        /// Only a remote session for the given process disables the diagnostic; every other case
        /// returns true.
        /// </summary>
        public override bool IsCommodityDiagnosticsSupported(int ProcessID)
        {
            if (RDPHelper.IsRemoteSession(ProcessID))
            {
                _log.Verbose("Cannot run Bluetooth test in Remote session");
                return false;
            }

            return true;
        }

        [DiagnosticMethod]
        private async Task<List<DiagnosticsDatatypeItem<BluetoothDiagnosticResult>>> RunBluetoothTestAsync(List<string> itemIDs, BluetoothDiagnosticArguments arguments, IProgress<ProgressUpdate>? progress, CancellationToken cancellationToken)
        {
            Guid guid = new BluetoothDiagnosticResult().Metadata.GetDatatypeGuid();
            // Each entry is a (deviceId, isInstalled, hasDriverError) tuple that the loop below
            // deconstructs.
            var deviceStatusEntries = GetDeviceStatus(guid, itemIDs, progress, "Bluetooth - Functional Tests", "idiag.blutooth.test", arguments.AppProcessId, WindowsNativeConstants.GUID_DEVCLASS_BLUETOOTH, false);

            // With no entries, an empty list is returned before the UI proxy field is touched.
            if (!deviceStatusEntries.Any())
            {
                return new List<DiagnosticsDatatypeItem<BluetoothDiagnosticResult>>();
            }

            List<DiagnosticsDatatypeItem<BluetoothDiagnosticResult>> results = new();

            int deviceIndex = 1;
            // The total drives the per-device percentages and lets RunTestAsync recognise the last
            // device.
            int totalDeviceCount = deviceStatusEntries.Count();

            UiEngineInterfaceProxy = arguments.UiEngineInterfaceProxy!;
            foreach ((string deviceId, bool isInstalled, bool hasDriverError) in deviceStatusEntries)
            {
                // The percentage is truncated; for example, device 2 of 3 gives (int)(200.0 / 3) =
                // 66.
                int progressPercentage = (int)((deviceIndex * 100.0) / totalDeviceCount);
                if (!isInstalled)
                {
                    SendNoDeviceProgressUpdate(progress, "Bluetooth - Functional Tests", "idiag.blutooth.test", deviceId, progressPercentage);
                    // The index advances on every path, including skips, so it always matches the
                    // device's position in the list.
                    deviceIndex++;
                    continue;
                }
                else if (hasDriverError)
                {
                    SendDeviceDriverErrorProgressUpdate(progress, "Bluetooth - Functional Tests", "idiag.blutooth.test", progressPercentage, deviceId);
                    deviceIndex++;
                    continue;
                }

                // Tests run one after another, each awaited before the next starts, and the
                // timestamp is taken after the test finishes.
                results.Add(new DiagnosticsDatatypeItem<BluetoothDiagnosticResult>(
                            await RunTestAsync(arguments.GetDiagnosticType(), deviceId, progress, deviceIndex, totalDeviceCount, cancellationToken), deviceId, DateTimeOffset.UtcNow));
                deviceIndex++;
            }
            
            return results;
        }

        private async Task<BluetoothDiagnosticResult> RunTestAsync(BluetoothDiagnosticResult.Types.BluetoothDiagnosticType diagnosticType, string itemId, IProgress<ProgressUpdate>? progress, int deviceIndex, int totalDeviceCount, CancellationToken cancellationToken)
        {
            // Created inside the task on first use, so it captures progressData and progress for
            // this device only.
            RunTestCallback? updateDiagnosticProgress = null;

            // The result starts as a failure with an empty string; both the success path and the
            // catch block overwrite it.
            BluetoothDiagnosticResult result = new BluetoothDiagnosticResult
            {
                DiagnosticType = diagnosticType,
                OverallResult = new DiagnosticResult()
                {
                    Iteration = 1,
                    TotalIterations = 1,
                    Result = false,
                    ResultString = string.Empty,
                }
            };

            // This one instance is shared by the callback and the final report; every Report sends
            // a Clone so later changes do not alter snapshots that were already reported.
            ProgressUpdate progressData = new ProgressUpdate
            {
                OverallProgress = 0,
                Progress = 0, //starting
                StartTime = Timestamp.FromDateTimeOffset(DateTimeOffset.UtcNow),
                Result = ResultType.Running,
                ResultKey = BaseDiagnostic.GetMappedResultKey(ResultType.Running),
                TestName = "Bluetooth - Functional Tests",
                TestKey = "idiag.blutooth.test",
                DeviceId = itemId
            };

            // If the token is already cancelled before the work starts, Task.Run returns a
            // cancelled task and this await throws instead of returning a result.
            return await Task.Run(async () =>
            {
                var percentProgress = 0f;

                try
                {
                    // The REKey is built from the status code, giving "Network_Bluetooth_D1314".
                    progressData.StatusCode = "D1314";
                    progressData.REKey = "Network_Bluetooth_" + progressData.StatusCode;
                    progress?.Report(progressData.Clone());
                    _log.Debug($"{nameof(BluetoothDiagnostic)}: Starting execution of {nameof(RunTestAsync)}: {percentProgress}% done");
                    // The engine's callback copies PercentageComplete into Progress and reports a
                    // fresh clone each time it fires.
                    updateDiagnosticProgress ??= new RunTestCallback((CallbackData cbd) =>
                    {
                        progressData.Progress = cbd.PercentageComplete;
                        progress?.Report(progressData.Clone());
                    });

                    // An empty string means no final status yet; it stays empty when there is no
                    // proxy.
                    string testFinalResult = "";
                    if (UiEngineInterfaceProxy != null)
                    {
                         // The scan test is started for the PnP id that GetPnpDeviceId derives
                         // from the item id.
                         await UiEngineInterfaceProxy.InvokeUI(IdmName, (ushort)BluetoothTestType.Scan, GetPnpDeviceId(itemId), updateDiagnosticProgress, cancellationToken);
                         // Status is polled with no delay until GetTestStatus returns a non-empty
                         // string.
                         while (testFinalResult == "")
                         {
                             testFinalResult = await UiEngineInterfaceProxy.GetTestStatus();
                         }

                        await UiEngineInterfaceProxy.GetTestErrorCodes();
                    }

                    // Update progress data
                    progressData.Duration = Timestamp.FromDateTimeOffset(DateTimeOffset.UtcNow) - progressData.StartTime;
                    // Progress is forced to 100 for the device once a status is available.
                    progressData.Progress = 100;
                    // The status string is mapped to a result type, which in turn selects the
                    // result key evaluated below.
                    progressData.Result = GetMappedResultType(testFinalResult);
                    progressData.ResultKey = GetMappedResultKey(progressData.Result);

                    (result.OverallResult.ResultString, result.OverallResult.Result) = EvaluateOverallResult(new List<string>() { progressData.ResultKey });
                }
                catch (Exception ex)
                {
                    // Any exception, including one raised by the UI calls, is recorded as
                    // UnexpectedError rather than rethrown.
                    progressData.Result = ResultType.UnexpectedError;
                    progressData.ResultKey = GetMappedResultKey(progressData.Result);
                    (result.OverallResult.ResultString, result.OverallResult.Result) = EvaluateOverallResult(new List<string>() { progressData.ResultKey });

                    _log.Error(ErrorMessage).Debug("The Bluetooth diagnostic failed: " + ex.Message);
                }
                finally
                {
                    // Ensures we report progress near 100% at the end of each iteration.
                    progressData.OverallProgress = (int)((deviceIndex * 1.0 / totalDeviceCount) * 100);
                    // Marked complete in finally, so a completion report goes out on both success
                    // and failure.
                    progressData.IsDiagnosticCompleted = true;
                    // Truncation can leave the last device below 100, so the value is forced up;
                    // earlier devices keep their truncated value, for example 66 for device 2 of
                    // 3.
                    if (deviceIndex == totalDeviceCount && progressData.OverallProgress != 100)
                    {
                        // for last progress, report 100
                        progressData.OverallProgress = 100;
                    }

                    // This final snapshot carries the result, duration and overall progress for
                    // the device.
                    progress?.Report(progressData.Clone());
                    _log.Info($"{nameof(BluetoothDiagnostic)}: Completed execution of {nameof(RunTestAsync)}: {percentProgress}% done with result {result.OverallResult.ResultString}");
                }

                return result;
            }, cancellationToken);
        }
    }
}
