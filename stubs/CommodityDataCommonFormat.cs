// Stands in for the host's common format of collected telemetry.
using System;
using Torritix.TechHub.Common.Utilities.Extensions;
using Torritix.TechHub.Sdk.Metadata;

namespace Torritix.TechHub.Common
{
    public enum CommodityType
    {
        CommodityBluetooth
    }

    public class CommodityDataCommonFormat
    {
        public Guid DatatypeGuid { get; init; }

        public string ItemId { get; init; } = string.Empty;

        public bool IsTestable { get; init; }

        public CommodityType Type { get; init; }

        public object? Data { get; init; }

        public static CommodityDataCommonFormat GetCommonType(DatatypeMetadata metadata, object data, string itemId, bool isTestable, CommodityType type)
        {
            return new()
            {
                DatatypeGuid = metadata.GetDatatypeGuid(),
                ItemId = itemId,
                IsTestable = isTestable,
                Type = type,
                Data = data,
            };
        }
    }
}
