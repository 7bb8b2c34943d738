using System;
using Torritix.TechHub.TelemetryData;

namespace Torritix.TechHub.Plugins
{
    /// <summary>
    /// The bluetoothDataEx class to hold the Bluetooth information and itemid.
    /// </summary>
    public class BluetoothDataEx
    {
        /// <summary>
        /// Gets the itemid of a bluetooth.
        /// </summary>
        public string ItemId { get; init; }

        /// <summary>
        /// Gets the Timestamp when data was collected for caching purposes.
        /// </summary>
        public DateTimeOffset CollectionTime { get; init; }

        /// <summary>
        /// Gets a value indicating whether the Bluetooth should be tested or not.
        /// </summary>
        public bool IsTestable { get; init; }

        /// <summary>
        /// Gets the Bluetooth device information.
        /// </summary>
        public BluetoothDeviceInfo Info { get; init; }
    }
}
