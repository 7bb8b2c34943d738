// Stands in for the SDK's logging: each line goes to standard error as "LEVEL logId: text".
using System;

namespace Torritix.TechHub.Sdk.Common.Utilities.Logging
{
    public interface IDtpLog
    {
        IDtpLog Verbose(string text);

        IDtpLog Debug(string text);

        IDtpLog Debug(Exception exception, string text);

        IDtpLog Info(string text);

        IDtpLog Error(string text);
    }

    internal class DtpLog : IDtpLog
    {
        private readonly string _logId;

        public DtpLog(string logId)
        {
            _logId = logId;
        }

        public IDtpLog Verbose(string text) => Write("VERBOSE", text);

        public IDtpLog Debug(string text) => Write("DEBUG", text);

        public IDtpLog Debug(Exception exception, string text) => Write("DEBUG", $"{text}: {exception}");

        public IDtpLog Info(string text) => Write("INFO", text);

        public IDtpLog Error(string text) => Write("ERROR", text);

        private IDtpLog Write(string level, string text)
        {
            Console.Error.WriteLine($"{level} {_logId}: {text}");
            return this;
        }
    }

    /// <summary>
    /// Base of the SDK's classes that log extended debug properties.
    /// </summary>
    public class DebugExProperty
    {
        public DebugExProperty(IDtpLog log)
        {
        }
    }
}
