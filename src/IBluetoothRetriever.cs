using Torritix.TechHub.Common;
using System.Collections.Generic;
using System.Threading;

namespace Torritix.TechHub.Plugins
{
    /// <summary>
    /// Interface exposing methods to expose the Bluetooth data.
    /// </summary>
    public interface IBluetoothRetriever
    {
        /// <summary>
        /// Interface exposing method to let the framework collect data
        /// </summary>
        /// <returns>List of the collected Bluetooth data</returns>
        List<CommodityDataCommonFormat> CollectData(CancellationToken cancellationToken);
        
        /// <summary>
        /// Get all bluetooth device Id.
        /// </summary>
        /// <returns>The list of Bluetooth device Id.</returns>
        List<string> GetValidItemIds();
    }
}
