// Stands in for the host SDK's platform helpers: Windows' constants and the remote desktop check.
using System;
using System.IO;
using System.Linq;

namespace Torritix.TechHub.Common.Utilities.WindowsPlatform
{
    public static class WindowsNativeConstants
    {
        public static readonly Guid GUID_DEVCLASS_BLUETOOTH = new("e0cbf06c-cd8b-4647-bb8a-263b43f0f974");
    }
}

namespace Torritix.TechHub.Common.Utilities.Helpers
{
    public static class RDPHelper
    {
        /// <summary>
        /// True when that process's environment holds SESSIONNAME starting with "RDP-", as Windows sets
        /// it for a remote desktop session; false otherwise or when it can't be read.
        /// </summary>
        public static bool IsRemoteSession(int processId)
        {
            try
            {
                return File.ReadAllText($"/proc/{processId}/environ").Split('\0').Any(v => v.StartsWith("SESSIONNAME=RDP-"));
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }
    }
}
