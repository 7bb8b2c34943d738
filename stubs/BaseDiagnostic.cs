// Stands in for the host SDK's base classes of a diagnostic plug-in.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Torritix.TechHub.Common;
using Torritix.TechHub.DiagnosticResults;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.TechHub.Common.Utilities.BaseClasses
{
    public class BaseDiagnostic
    {
        protected readonly IDtpLog _log;

        public BaseDiagnostic(string logId)
        {
            _log = new DtpLog(logId);
        }

        public static ResultType GetMappedResultType(string status)
        {
            return status switch
            {
                "PASSED" => ResultType.Passed,
                "FAILED" => ResultType.Failed,
                _ => ResultType.UnexpectedError,
            };
        }

        public static string GetMappedResultKey(ResultType result)
        {
            return result switch
            {
                ResultType.Running => "idiag.result.running",
                ResultType.Passed => "idiag.result.passed",
                ResultType.Failed => "idiag.result.failed",
                ResultType.DeviceNotFound => "idiag.result.nodevice",
                ResultType.DriverError => "idiag.result.drivererror",
                _ => "idiag.result.unexpectederror",
            };
        }
    }

    public abstract class BaseDiagnosticPlugin : BaseDiagnostic
    {
        public BaseDiagnosticPlugin(string logId, Guid diagnosticGuid)
            : base(logId)
        {
        }

        public abstract List<string> GetItemIds(Guid diagnosticId);

        public abstract List<CommodityDataCommonFormat> CollectData(CancellationToken cancellationToken);

        public virtual bool IsCommodityDiagnosticsSupported(int processId) => true;

        /// <summary>
        /// The item id less its prefix up to the first '_'.
        /// </summary>
        protected string GetPnpDeviceId(string itemId) => itemId[(itemId.IndexOf('_') + 1)..];

        /// <summary>
        /// For each item id, in order: whether a device of that class has its PnP id, and whether that
        /// device has a problem code.
        /// </summary>
        protected List<(string ItemId, bool IsInstalled, bool HasDriverError)> GetDeviceStatus(Guid datatypeGuid, List<string> itemIds, IProgress<ProgressUpdate>? progress, string testName, string testKey, int appProcessId, Guid classGuid, bool flag)
        {
            List<DeviceEnumeration.DeviceInformation> devices = new();
            DeviceEnumeration.GetAllDevInfoForClassGuid(classGuid.ToString("B"), devices);
            return itemIds.Select(itemId =>
            {
                string pnpDeviceId = GetPnpDeviceId(itemId);
                DeviceEnumeration.DeviceInformation? device = devices.FirstOrDefault(d => d.DeviceId == pnpDeviceId);
                return (itemId, device is not null, device is not null && device.ProblemCode != 0);
            }).ToList();
        }

        protected void SendNoDeviceProgressUpdate(IProgress<ProgressUpdate>? progress, string testName, string testKey, string deviceId, int overallProgress)
        {
            SendCompletedProgressUpdate(progress, testName, testKey, deviceId, overallProgress, ResultType.DeviceNotFound);
        }

        protected void SendDeviceDriverErrorProgressUpdate(IProgress<ProgressUpdate>? progress, string testName, string testKey, int overallProgress, string deviceId)
        {
            SendCompletedProgressUpdate(progress, testName, testKey, deviceId, overallProgress, ResultType.DriverError);
        }

        /// <summary>
        /// The passed key when every key is the passed key, else the first other key.
        /// </summary>
        protected (string, bool) EvaluateOverallResult(List<string> resultKeys)
        {
            string passedKey = GetMappedResultKey(ResultType.Passed);
            string? failedKey = resultKeys.FirstOrDefault(key => key != passedKey);
            return failedKey is null ? (passedKey, true) : (failedKey, false);
        }

        private static void SendCompletedProgressUpdate(IProgress<ProgressUpdate>? progress, string testName, string testKey, string deviceId, int overallProgress, ResultType result)
        {
            progress?.Report(new()
            {
                TestName = testName,
                TestKey = testKey,
                DeviceId = deviceId,
                Progress = 100,
                OverallProgress = overallProgress,
                Result = result,
                ResultKey = GetMappedResultKey(result),
                IsDiagnosticCompleted = true,
            });
        }
    }
}
