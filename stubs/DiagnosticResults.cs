// Stands in for the SDK's diagnostic result, argument and progress types.
using System;
using Google.Protobuf.WellKnownTypes;
using Torritix.TechHub.Sdk.Metadata;
using UIEngine;

namespace Torritix.TechHub.DiagnosticResults
{
    public enum ResultType
    {
        Running,
        Passed,
        Failed,
        UnexpectedError,
        DeviceNotFound,
        DriverError,
    }

    public class DiagnosticResult
    {
        public int Iteration { get; set; }

        public int TotalIterations { get; set; }

        public bool Result { get; set; }

        public string ResultString { get; set; } = string.Empty;
    }

    public class BluetoothDiagnosticResult
    {
        private static readonly Guid DatatypeGuid = new("a7c3e1f9-2b4d-4f6a-8e0c-9d1b3f5a7c2e");

        public DatatypeMetadata Metadata { get; } = new(DatatypeGuid);

        public Types.BluetoothDiagnosticType DiagnosticType { get; set; }

        public DiagnosticResult OverallResult { get; set; } = new();

        public static class Types
        {
            public enum BluetoothDiagnosticType
            {
                Scan,
            }
        }
    }

    public class BluetoothDiagnosticArguments
    {
        public int AppProcessId { get; init; }

        public uiEngineServerInterfaces? UiEngineInterfaceProxy { get; init; }

        public BluetoothDiagnosticResult.Types.BluetoothDiagnosticType DiagnosticType { get; init; }

        public BluetoothDiagnosticResult.Types.BluetoothDiagnosticType GetDiagnosticType() => DiagnosticType;
    }

    public class DiagnosticsDatatypeItem<T>
    {
        public DiagnosticsDatatypeItem(T data, string itemId, DateTimeOffset time)
        {
            Data = data;
            ItemId = itemId;
            Time = time;
        }

        public T Data { get; }

        public string ItemId { get; }

        public DateTimeOffset Time { get; }
    }

    public class ProgressUpdate
    {
        public string TestName { get; set; } = string.Empty;

        public string TestKey { get; set; } = string.Empty;

        public string DeviceId { get; set; } = string.Empty;

        public int Progress { get; set; }

        public int OverallProgress { get; set; }

        public Timestamp? StartTime { get; set; }

        public Duration? Duration { get; set; }

        public ResultType Result { get; set; }

        public string ResultKey { get; set; } = string.Empty;

        public string StatusCode { get; set; } = string.Empty;

        public string REKey { get; set; } = string.Empty;

        public bool IsDiagnosticCompleted { get; set; }

        /// <summary>
        /// A copy, so that each report is a snapshot.
        /// </summary>
        public ProgressUpdate Clone() => (ProgressUpdate)MemberwiseClone();
    }
}
