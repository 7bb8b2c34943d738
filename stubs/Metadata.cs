// Stands in for the SDK's metadata: the datatype a result carries, and the Guid of this diagnostic.
using System;

namespace Torritix.TechHub.Sdk.Metadata
{
    public class DatatypeMetadata
    {
        public DatatypeMetadata(Guid datatypeGuid)
        {
            DatatypeGuid = datatypeGuid;
        }

        public Guid DatatypeGuid { get; }
    }
}

namespace Torritix.TechHub.Metadata
{
    public static class BluetoothDiagnosticInfo
    {
        public static readonly Guid Guid = new("5d0b8a2e-6c3f-4e1a-9b7d-2f8e4c6a1b3d");
    }
}

namespace Torritix.TechHub.Common.Utilities.Extensions
{
    using Torritix.TechHub.Sdk.Metadata;

    public static class MetadataExtensions
    {
        public static Guid GetDatatypeGuid(this DatatypeMetadata metadata) => metadata.DatatypeGuid;
    }
}
