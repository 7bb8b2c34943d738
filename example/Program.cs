// Does the host's part: loads the plug-in marked [Plugin] and runs each of its jobs once.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Common.Utilities.BaseClasses;
using Torritix.TechHub.DiagnosticResults;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Plugins;
using UIEngine;

namespace Example
{
    /// <summary>
    /// Host side only: it finds the plug-in and its test by attribute and calls them through
    /// reflection, so it needs no compile-time knowledge of the test's signature or result type.
    /// </summary>
    public static class Program
    {
        private static readonly JsonSerializerOptions JsonOptions = new()
        {
            WriteIndented = true,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            Converters = { new JsonStringEnumConverter() },
        };

        public static async Task Main(string[] args)
        {
            // Single throws unless exactly one type in the plug-in's assembly carries [Plugin].
            // That type is then built through a constructor taking an IAgent, here the empty
            // Agent.
            Type pluginType = typeof(BluetoothDiagnostic).Assembly.GetTypes().Single(t => t.IsDefined(typeof(PluginAttribute)));
            BaseDiagnosticPlugin plugin = (BaseDiagnosticPlugin)Activator.CreateInstance(pluginType, new Agent())!;

            // GetItemIds may return null when there is nothing to test, so the print falls back to
            // an empty list.
            List<string>? itemIds = plugin.GetItemIds(BluetoothDiagnosticInfo.Guid);
            Console.WriteLine($"Item ids: {string.Join(", ", itemIds ?? new())}");
            Console.WriteLine($"Telemetry: {JsonSerializer.Serialize(plugin.CollectData(CancellationToken.None), JsonOptions)}");

            int processId = Environment.ProcessId;
            // The process id passed here is the one the test later gets as AppProcessId. When the
            // plug-in says no, the program stops before any test runs.
            bool supported = plugin.IsCommodityDiagnosticsSupported(processId);
            Console.WriteLine($"Diagnostics supported: {supported}");
            if (!supported)
            {
                return;
            }

            // Public and non-public instance methods are both searched. Single throws unless
            // exactly one of them is marked [DiagnosticMethod].
            MethodInfo test = pluginType.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Single(m => m.IsDefined(typeof(DiagnosticMethodAttribute)));
            BluetoothDiagnosticArguments arguments = new() { AppProcessId = processId, UiEngineInterfaceProxy = new uiEngineServerInterfaces() };
            // Ids given on the command line replace the plug-in's own ids, so a chosen device can
            // be tested. With neither, the test gets an empty list.
            List<string> testedIds = args.Length > 0 ? args.ToList() : itemIds ?? new();
            // The argument array must match the test's parameter order: item ids, arguments,
            // progress, then token.
            Task run = (Task)test.Invoke(plugin, new object?[] { testedIds, arguments, new ConsoleProgress(), CancellationToken.None })!;
            await run;
            // The awaited task has already finished, so reading Result here does not block.
            // Reflection is needed because the task's result type is not named in this code.
            object? results = run.GetType().GetProperty("Result")!.GetValue(run);
            Console.WriteLine($"Results: {JsonSerializer.Serialize(results, JsonOptions)}");
        }

        /// <summary>
        /// IAgent declares no members, so an empty class is enough to satisfy the plug-in's
        /// constructor.
        /// </summary>
        private class Agent : IAgent
        {
        }

        /// <summary>
        /// Prints each update on one line as it is reported.
        /// </summary>
        private class ConsoleProgress : IProgress<ProgressUpdate>
        {
            public void Report(ProgressUpdate update)
            {
                Console.WriteLine($"Progress: device {update.DeviceId}, progress {update.Progress}, overall {update.OverallProgress}, result {update.Result}, key {update.ResultKey}, completed {update.IsDiagnosticCompleted}");
            }
        }
    }
}
