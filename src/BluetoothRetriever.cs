/*
 * Collects Bluetooth adapter telemetry and item ids by enumerating devices of one class GUID and
 * keeping only those whose device id starts with "USB". CollectData calls GetAllBluetoothData,
 * which pairs at most the first such device with radio data read once through the native Bluetooth
 * radio APIs. Each record is then converted to the common commodity format, and failures are
 * logged and give an empty list. GetValidItemIds applies the same USB filter plus a service-name
 * check. It derives ids with the same "Bluetooth_" plus device id rule, including the DEV_
 * fallback, that CreateBluetoothDataEx uses.
 */
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Utilities.Helpers;
using Torritix.TechHub.DiagnosticResults;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.TechHub.Sdk.Metadata;
using Torritix.TechHub.TelemetryData;
using Google.Protobuf.WellKnownTypes;
using Microsoft.Win32.SafeHandles;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using BluetoothDeviceInfo = Torritix.TechHub.TelemetryData.BluetoothDeviceInfo;
using static Torritix.TechHub.Sdk.Common.Utilities.Helpers.DeviceEnumeration;
using static PInvoke.GetBluetoothRadioInfo;

namespace Torritix.TechHub.Plugins
{
    public class BluetoothRetriever : DebugExProperty, IBluetoothRetriever
    {
        private const string BluetoothGuid = "{e0cbf06c-cd8b-4647-bb8a-263b43f0f974}";
        private readonly IDtpLog _log;

        public BluetoothRetriever(IDtpLog log)
            : base(log)
        {
            _log = log;
        }

        /// <summary>
        /// Interface exposing method to let the framework collect data
        /// </summary>
        /// <returns>List of the collected Bluetooth data</returns>
        public List<CommodityDataCommonFormat> CollectData(CancellationToken cancellationToken)
        {
            try
            {
                // Cancellation is checked only once, before enumeration; the resulting exception
                // is caught below, logged, and turned into an empty list.
                cancellationToken.ThrowIfCancellationRequested();

                List<BluetoothDataEx>? bluetoothDataEx = GetAllBluetoothData();
                // Both null (no USB Bluetooth device) and an empty list (record creation failed)
                // give an empty result.
                if (bluetoothDataEx == null || bluetoothDataEx.Count == 0)
                {
                    return new();
                }

                List<CommodityDataCommonFormat> allResults = new(bluetoothDataEx.Count);

                foreach (var d in bluetoothDataEx)
                {
                    // Each record is tagged as a Bluetooth commodity and carries the metadata of a
                    // fresh BluetoothDiagnosticResult.
                    CommodityDataCommonFormat commodityDataCommonFormatted = CommodityDataCommonFormat.GetCommonType(
                        new BluetoothDiagnosticResult().Metadata,
                        d.Info,
                        d.ItemId,
                        d.IsTestable,
                        CommodityType.CommodityBluetooth);
                    
                    allResults.Add(commodityDataCommonFormatted);
                }

                return allResults;
            }
            catch (Exception ex)
            {
                _log.Error(BluetoothDiagnostic.CollectErrorMessage).Debug(ex, nameof(CollectData));
                return new List<CommodityDataCommonFormat>();
            }
        }

        private List<BluetoothDataEx>? GetAllBluetoothData()
        {
            List<DeviceInformation>? devicesInfo = new();
            // The enumeration fills the list passed in rather than returning one.
            DeviceEnumeration.GetAllDevInfoForClassGuid(BluetoothGuid, devicesInfo);
            List<DeviceInformation>? btDevicesInfo = GetUsbBluetoothDevice(devicesInfo);

            if (btDevicesInfo == null || btDevicesInfo.Count == 0)
            {
                return null;
            }

            // Radio data is read once and shared by every device record built from it.
            Tuple<string, ushort, bool, bool, ulong> bluetoothRadioData = GetBluetoothRadioData();
            List<BluetoothDataEx>? bluetoothDataEx = new(btDevicesInfo.Count);

            foreach (DeviceInformation btDeviceInfo in btDevicesInfo)
            {
                BluetoothDataEx? baseDataEx = CreateBluetoothDataEx(btDeviceInfo, bluetoothRadioData);

                if (baseDataEx == null)
                {
                    _log.Error(BluetoothDiagnostic.CollectErrorMessage).Debug($"GetAllBluetoothData: Fail to get this product, skip to next.");

                    // The loop stops after the first device whether or not its record was built,
                    // so the list holds at most one entry and is empty, not null, on failure.
                    break;
                }
                else
                {
                    bluetoothDataEx.Add(baseDataEx);

                    // No need to check for other BT devices connected to USB port since there is only one connector in most cases
                    break;
                }
            }

            return bluetoothDataEx;
        }

        /// <summary>
        /// Returns (MAC string, manufacturer, radio connected, radio on, 64-bit address); when no
        /// radio is found or its info call fails, it returns an empty string, zero, false, false
        /// and zero.
        /// </summary>
        public static Tuple<string, ushort, bool, bool, ulong> GetBluetoothRadioData()
        {
            string macWhole = string.Empty;
            ulong nAddress = 0;
            bool isRadioConnected = false;
            // Starts true and is cleared only when a radio is found but the connected-device
            // search returns nothing.
            bool isRadioOn = true;

            // create search params and parameter struct
            var p = new BluetoothFindRadioParams { };

            // Both the find handle and the radio handle are disposed when the method exits, on
            // every return path.
            using var hFind = BluetoothFindFirstRadio(p, out SafeFileHandle handle);
            using (handle)
            {
                if (!hFind.IsInvalid)
                {
                    // we've found a bluetooth radio to test out.
                    isRadioConnected = true;
                    var rInfo = new BluetoothRadioInfo { RadioInfoSize = 520 };

                    // A return of 0 is ERROR_SUCCESS; any other value falls through to the
                    // all-empty tuple.
                    if (BluetoothGetRadioInfo(handle, ref rInfo) == 0)
                    {
                        // store address for later
                        nAddress = rInfo.Address;
                        // The address is formatted as 12 uppercase hex digits, zero-padded.
                        macWhole = nAddress.ToString("X12");
                        // A colon is inserted every third position as the string grows; for
                        // example, 0123456789AB becomes 01:23:45:67:89:AB, and the loop ends when
                        // i reaches 17.
                        for (int i = 2; i < macWhole.Length; macWhole = macWhole.Insert(i, ":"), i += 3) { }

                        PInvoke.GetBluetoothRadioInfo.BluetoothDeviceInfo device = default;
                        // Only connected devices are requested and no inquiry is issued, so the
                        // search reflects current connections without scanning.
                        BluetoothDeviceSearchParams searchParams = new()
                        {
                            SearchParamSize = (uint)Marshal.SizeOf(typeof(BluetoothDeviceSearchParams)),
                            FReturnAuthenticated = false,
                            FReturnRemembered = false,
                            FReturnConnected = true,
                            FReturnUnknown = false,
                            FIssueInquiry = false,
                            CTimeoutMultiplier = 0,
                        };

                        device.DeviceInfoSize = (uint)Marshal.SizeOf(typeof(PInvoke.GetBluetoothRadioInfo.BluetoothDeviceInfo));

                        // A zero handle means no connected device was found, which is treated as
                        // radio off; otherwise the search handle is closed straight away.
                        IntPtr deviceFind = BluetoothFindFirstDevice(ref searchParams, ref device);
                        if (deviceFind == IntPtr.Zero)
                        {
                            isRadioOn = false;
                        }
                        else
                        {
                            BluetoothFindDeviceClose(deviceFind);
                        }

                        return Tuple.Create(macWhole, rInfo.Manufacturer, isRadioConnected, isRadioOn, nAddress);
                    }
                }

                return Tuple.Create(string.Empty, (ushort)0, false, false, 0UL);
            }
        }

        private BluetoothDataEx? CreateBluetoothDataEx(DeviceInformation deviceObj, Tuple<string, ushort, bool, bool, ulong> bluetoothRadioData)
        {
            try
            {
                string VendorId = string.Empty;
                string ProductId = string.Empty;
                string[] hardwareIdParts = Array.Empty<string>();
                // An empty HardwareIds collection throws here, and the catch below turns that into
                // a null record.
                string HardwareId = deviceObj.HardwareIds[0];
                string deviceId = deviceObj.DeviceId;

                // The device id is taken from the hardware id only when it is blank; for example,
                // "PCI\VEN_8086&DEV_1234" splits to ["PCI\VEN_8086","1234"], giving "1234".
                if (string.IsNullOrWhiteSpace(deviceId) && HardwareId.Contains("DEV_"))
                {
                    hardwareIdParts = HardwareId.Split(new string[] { "DEV_", "&" }, StringSplitOptions.RemoveEmptyEntries);
                    deviceId = hardwareIdParts.Length > 1 ? hardwareIdParts[1] : string.Empty;
                }

                if (HardwareId.Contains("VID_"))
                {
                    // For example, "USB\VID_1234&PID_5678" splits to ["USB\", "1234", "PID_5678"],
                    // so index 1 gives "1234".
                    hardwareIdParts = HardwareId.Split(new string[] { "VID_", "&" }, StringSplitOptions.RemoveEmptyEntries);
                    VendorId = hardwareIdParts.Length > 1 ? hardwareIdParts[1] : string.Empty;
                }

                // VEN_ is consulted only when VID_ produced no vendor id.
                if (string.IsNullOrWhiteSpace(VendorId) && HardwareId.Contains("VEN_"))
                {
                    hardwareIdParts = HardwareId.Split(new string[] { "VEN_", "&" }, StringSplitOptions.RemoveEmptyEntries);
                    VendorId = hardwareIdParts.Length > 1 ? hardwareIdParts[1] : string.Empty;
                }

                if (HardwareId.Contains("PID_"))
                {
                    // For example, "USB\VID_1234&PID_5678" splits to ["USB\VID_1234","5678"],
                    // giving "5678".
                    hardwareIdParts = HardwareId.Split(new string[] { "PID_", "&" }, StringSplitOptions.RemoveEmptyEntries);
                    ProductId = hardwareIdParts.Length > 1 ? hardwareIdParts[1] : string.Empty;
                }

                // The WMI driver query runs only when the device reports a service name.
                string? driverName = string.IsNullOrEmpty(deviceObj.Service) ? null
                                        : WmiQueryHelper.QuerySystemDriverProperty(deviceObj.Service);

                BluetoothDataEx bluetoothDataEx = new()
                {
                    ItemId = $"Bluetooth_{deviceId}",
                    CollectionTime = DateTimeOffset.UtcNow,
                    IsTestable = deviceObj.Service != null && (deviceObj.Service.Contains("BTHUSB") || deviceObj.Service.Contains("BthMini")),
                    Info = new BluetoothDeviceInfo()
                    {
                        Name = deviceObj.Description,
                        Description = "Bluetooth",
                        Manufacturer = deviceObj.Manufacturer,
                        HardwareIds = HardwareId,
                        ClassGuid = deviceObj.ClassGuid,
                        CompanyIdentifier = bluetoothRadioData.Item2,
                        DriverVersion = deviceObj.DriverVersion,
                        InfName = deviceObj.InfFile,
                        DriverProvider = deviceObj.DriverProvider,
                        VendorId = VendorId,
                        DeviceInstanceId = deviceId,
                        ProductId = ProductId,
                        DriverDate = Timestamp.FromDateTime(DateTime.SpecifyKind(deviceObj.DriverDate, DateTimeKind.Utc)),
                        Service = deviceObj.Service,
                        DriverName = driverName,
                        BthPort64Address = bluetoothRadioData.Item5,
                        MacAddress = bluetoothRadioData.Item1,
                        DeviceLocation = deviceObj.Location,
                        RadioOn = bluetoothRadioData.Item4,
                        RadioConnected = bluetoothRadioData.Item3,
                        PowerStatus = PowerStatusHelper.GetCurrentPowerStatus(),
                    },
                };

                // A nonzero radio address marks the device with the BluetoothPort capability.
                if (bluetoothRadioData.Item5 > 0)
                {
                    bluetoothDataEx.Info.Capability.Add("BluetoothPort");
                }

                return bluetoothDataEx;
            }
            catch (Exception ex)
            {
                _log.Error(BluetoothDiagnostic.CollectErrorMessage).Debug($"{nameof(BluetoothDataEx)}: An exception occurred while creating {nameof(BluetoothDataEx)} : {ex}");
                // Null tells GetAllBluetoothData to log the failure and stop.
                return null;
            }
        }

        /// <summary>
        /// Keeps devices whose DeviceId begins with "USB", ignoring case.
        /// </summary>
        private static List<DeviceInformation> GetUsbBluetoothDevice(List<DeviceInformation> devicesInfo) =>
            devicesInfo.Where(o => o.DeviceId.StartsWith("USB", StringComparison.OrdinalIgnoreCase)).ToList();


        /// <summary>
        /// Get all bluetooth device Id.
        /// </summary>
        /// <returns>The list of Bluetooth device Id.</returns>
        public List<string> GetValidItemIds()
        {
            // get all Bluetooth device and device Info
            List<DeviceInformation>? devicesInfo = new();
            DeviceEnumeration.GetAllDevInfoForClassGuid(BluetoothGuid, devicesInfo);
            List<DeviceInformation>? btDevicesInfo = GetUsbBluetoothDevice(devicesInfo);

            if (btDevicesInfo == null || btDevicesInfo.Count == 0)
            {
                // When there are no USB Bluetooth devices this returns null, not an empty list,
                // and callers receive that null.
                return null!;
            }

            var validIds = new List<string>();
            foreach (DeviceInformation btDeviceInfo in btDevicesInfo)
            {
                // Only devices served by BTHUSB or BthMini become item ids.
                if (btDeviceInfo.Service != null &&
                   (btDeviceInfo.Service.Contains("BTHUSB") || btDeviceInfo.Service.Contains("BthMini")))
                {
                    string deviceId = btDeviceInfo.DeviceId;
                    string HardwareId = btDeviceInfo.HardwareIds[0];

                    if (string.IsNullOrWhiteSpace(deviceId) && HardwareId.Contains("DEV_"))
                    {
                        var hardwareIdParts = HardwareId.Split(new string[] { "DEV_", "&" }, StringSplitOptions.RemoveEmptyEntries);
                        deviceId = hardwareIdParts.Length > 1 ? hardwareIdParts[1] : string.Empty;
                    }

                    // Ids use the same format as CreateBluetoothDataEx's ItemId, so ids and
                    // collected records line up for the same device.
                    validIds.Add($"Bluetooth_{deviceId}");
                }
            }

            return validIds;
        }
    }
}
