// Stands in for the UI engine server: runs the Bluetooth scan over the machine file.
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Stubs;
using Utilities;

namespace UIEngine
{
    public class uiEngineServerInterfaces
    {
        private string _status = string.Empty;
        private List<string> _errorCodes = new();

        /// <summary>
        /// Passes when the machine has a radio and a device with that PnP id; reports progress on the way.
        /// </summary>
        public Task InvokeUI(string idmName, ushort testId, string pnpDeviceId, RunTestCallback? callback, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            MachineFile machine = MachineFile.Load();
            List<string> errorCodes = new();
            if (machine.Radio is null)
            {
                errorCodes.Add("NO_RADIO");
            }

            callback?.Invoke(new() { PercentageComplete = 50 });
            if (!machine.Devices.Any(d => d.DeviceId == pnpDeviceId))
            {
                errorCodes.Add("NO_DEVICE");
            }

            callback?.Invoke(new() { PercentageComplete = 100 });
            _errorCodes = errorCodes;
            _status = errorCodes.Count == 0 ? "PASSED" : "FAILED";
            return Task.CompletedTask;
        }

        public Task<string> GetTestStatus() => Task.FromResult(_status);

        public Task<List<string>> GetTestErrorCodes() => Task.FromResult(_errorCodes);
    }
}

namespace Utilities
{
    public delegate void RunTestCallback(CallbackData data);

    public class CallbackData
    {
        public int PercentageComplete { get; init; }
    }
}
