// Stands in for the wrapped native Bluetooth diagnostic, over the machine file.
using System.Linq;
using Stubs;
using Torritix.TechHub.Common.Utilities.WindowsPlatform;

namespace BluetoothDiag
{
    public class BluetoothDiagnostic
    {
        /// <summary>
        /// One record per Bluetooth-class device: its service, then its item id.
        /// </summary>
        public string GetConfiguration()
        {
            string bluetoothClass = WindowsNativeConstants.GUID_DEVCLASS_BLUETOOTH.ToString("B");
            return string.Join("\n", MachineFile.Load().Devices
                .Where(d => string.Equals(d.ClassGuid, bluetoothClass, System.StringComparison.OrdinalIgnoreCase))
                .Select(d => $"{d.Service},Bluetooth_{d.DeviceId}"));
        }
    }
}
