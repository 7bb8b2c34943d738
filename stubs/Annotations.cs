// Stands in for the host framework's attributes, by which the host finds a plug-in and its test.
using System;

namespace Torritix.Client.Framework.Common.Annotations
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
        public PluginAttribute(string id, string name)
        {
        }

        public string Version { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class DiagnosticMethodAttribute : Attribute
    {
    }
}

namespace Torritix.Client.Framework.Interfaces
{
    /// <summary>
    /// The host's agent, handed to each plug-in it creates.
    /// </summary>
    public interface IAgent
    {
    }
}
