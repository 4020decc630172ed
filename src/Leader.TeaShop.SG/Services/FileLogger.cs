using System.Text;
using Leader.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Microsoft.Extensions.Logging
{
    public static class FileLoggerExtensions
    {
        /// <summary>
        /// Writes the program's log into one file a day (yyyy-MM-dd.log) in the folder, LogFiles.Folder
        /// when none is given.
        /// </summary>
        public static ILoggingBuilder AddFile(this ILoggingBuilder builder, string folder = null)
        {
            if (folder != null)
                LogFiles.Folder = folder;
            builder.Services.TryAddEnumerable(ServiceDescriptor.Singleton<ILoggerProvider, FileLoggerProvider>());
            return builder;
        }
    }
}

namespace Leader.Services
{
    /// <summary>
    /// Where the log files are: a Logs folder beside the program unless set.
    /// </summary>
    public static class LogFiles
    {
        public static string Folder { get; set; } = Path.Combine(AppContext.BaseDirectory, "Logs");

        public const string Extension = ".log";

        public static string FileOf(DateTime time) => Path.Combine(Folder, time.ToString("yyyy-MM-dd") + Extension);

        /// <summary>
        /// One entry: "yyyy-MM-dd HH:mm:ss.fff [Level] Category: message", the message's further lines
        /// (and the exception) on the lines that follow.
        /// </summary>
        public static string Format(DateTime time, LogLevel level, string category, string message)
            => $"{time:yyyy-MM-dd HH:mm:ss.fff} [{level}] {category}: {message}";
    }

    [ProviderAlias("File")]
    public sealed class FileLoggerProvider : ILoggerProvider
    {
        readonly object _lock = new();

        public ILogger CreateLogger(string categoryName) => new FileLogger(this, categoryName);

        internal void Write(string entry)
        {
            lock (_lock)
            {
                var file = LogFiles.FileOf(DateTime.Now);
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                // Shared, so that LogImportService and the log view read it while it grows.
                using var stream = new FileStream(file, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete);
                using var writer = new StreamWriter(stream, Encoding.UTF8);
                writer.WriteLine(entry);
            }
        }

        public void Dispose()
        {
        }

        sealed class FileLogger(FileLoggerProvider provider, string category) : ILogger
        {
            public IDisposable BeginScope<TState>(TState state) where TState : notnull => null;

            public bool IsEnabled(LogLevel logLevel) => logLevel != LogLevel.None;

            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
            {
                if (!IsEnabled(logLevel))
                    return;
                var message = formatter(state, exception);
                if (exception != null)
                    message += Environment.NewLine + exception;
                provider.Write(LogFiles.Format(DateTime.Now, logLevel, category, message));
            }
        }
    }
}
