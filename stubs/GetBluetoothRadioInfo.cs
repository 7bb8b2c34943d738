// Stands in for the Windows Bluetooth API (bthprops), over the radio of the machine file.
using System;
using Microsoft.Win32.SafeHandles;
using Stubs;

namespace PInvoke
{
    public static class GetBluetoothRadioInfo
    {
        public struct BluetoothFindRadioParams
        {
        }

        public struct BluetoothRadioInfo
        {
            public uint RadioInfoSize;
            public ulong Address;
            public ushort Manufacturer;
        }

        public struct BluetoothDeviceInfo
        {
            public uint DeviceInfoSize;
        }

        public struct BluetoothDeviceSearchParams
        {
            public uint SearchParamSize;
            public bool FReturnAuthenticated;
            public bool FReturnRemembered;
            public bool FReturnUnknown;
            public bool FReturnConnected;
            public bool FIssueInquiry;
            public byte CTimeoutMultiplier;
        }

        /// <summary>
        /// Both handles are invalid when the machine has no radio.
        /// </summary>
        public static SafeFileHandle BluetoothFindFirstRadio(BluetoothFindRadioParams findParams, out SafeFileHandle radio)
        {
            IntPtr value = MachineFile.Load().Radio is null ? IntPtr.Zero : 1;
            radio = new(value, false);
            return new(value, false);
        }

        public static uint BluetoothGetRadioInfo(SafeFileHandle radio, ref BluetoothRadioInfo radioInfo)
        {
            MachineFile.RadioInfo? found = MachineFile.Load().Radio;
            if (radio.IsInvalid || found is null)
            {
                return 6; // ERROR_INVALID_HANDLE
            }

            radioInfo.Address = found.Address;
            radioInfo.Manufacturer = found.Manufacturer;
            return 0;
        }

        /// <summary>
        /// Non-zero when the search asks for connected devices and the radio has any.
        /// </summary>
        public static IntPtr BluetoothFindFirstDevice(ref BluetoothDeviceSearchParams searchParams, ref BluetoothDeviceInfo deviceInfo)
        {
            bool found = searchParams.FReturnConnected && MachineFile.Load().Radio?.ConnectedDevices > 0;
            return found ? 1 : IntPtr.Zero;
        }

        /// <summary>
        /// Closes a search that BluetoothFindFirstDevice opened; false for the zero handle, which opens none.
        /// </summary>
        public static bool BluetoothFindDeviceClose(IntPtr find)
        {
            return find != IntPtr.Zero;
        }
    }
}
