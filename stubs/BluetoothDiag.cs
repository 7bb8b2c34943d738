// Stands in for the wrapped native Bluetooth diagnostic, over the machine file.
using System.Collections.Generic;
using System.Linq;
using Torritix.TechHub.Common.Utilities.WindowsPlatform;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;

namespace BluetoothDiag
{
    public class BluetoothDiagnostic
    {
        /// <summary>
        /// One record per Bluetooth-class device: its service, then its item id.
        /// </summary>
        public string GetConfiguration()
        {
            List<DeviceEnumeration.DeviceInformation> devices = new();
            DeviceEnumeration.GetAllDevInfoForClassGuid(WindowsNativeConstants.GUID_DEVCLASS_BLUETOOTH.ToString("B"), devices);
            return string.Join("\n", devices.Select(d => $"{d.Service},Bluetooth_{d.DeviceId}"));
        }
    }
}
