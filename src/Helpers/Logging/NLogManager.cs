using System;
using System.Linq;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace MivoVan.Helpers.Logging
{
    /// <summary>
    /// Sets NLog up once for the whole app. Log lines are kept in memory, the most recent ones
    /// only, so a crash report can carry them (CollectLogs).
    /// </summary>
    public class NLogManager
    {
        const int MaxLogLines = 500;

        public static NLogManager Instance { get; } = new NLogManager();

        readonly MemoryTarget _memoryTarget = new MemoryTarget("memory")
        {
            Layout = "${longdate} ${level:uppercase=true} ${logger} ${message} ${exception:format=tostring}",
            MaxLogsCount = MaxLogLines
        };

        NLogManager()
        {
            var config = new LoggingConfiguration();
            config.AddRule(LogLevel.Debug, LogLevel.Fatal, _memoryTarget);
            LogManager.Configuration = config;
        }

        public Logger GetLogger(string name) => LogManager.GetLogger(name);

        public string CollectLogs() => string.Join(Environment.NewLine, _memoryTarget.Logs.ToArray());
    }
}
