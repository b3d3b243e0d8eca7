/*
 * Appends one text line per launch event to a log file: a UTC round-trip timestamp, the event name
 * and space-separated key=value details, joined by vertical bars. START records the process ID and
 * executable path, EXIT the exit code, classification and run time, and ERROR the exception type
 * and message. Each write locks, resolves the full path and creates the folder before it appends.
 */
using System;
using System.IO;
using TelteDor.Models;

namespace TelteDor.Services
{
    public sealed class FileGameLaunchLogger : IGameLaunchLogger
    {
        private readonly string logFile;
        private readonly object sync;

        public FileGameLaunchLogger(string logFile)
        {
            this.logFile = logFile;
            sync = new object();
        }

        public void Started(GameLaunchTarget target, int processId) =>
            Write("START", $"pid={processId} executable={target.ExecutablePath}");

        public void Finished(GameProcessResult result)
        {
            // Run time is ExitedAt minus StartedAt, rounded to whole milliseconds, so 1500.6 ms is
            // logged as duration_ms=1501.
            Write("EXIT", $"pid={result.ProcessId} code={result.ExitCode} classification={result.Classification} duration_ms={(result.ExitedAt - result.StartedAt).TotalMilliseconds:F0}");
        }

        public void Failed(Exception exception) =>
            Write("ERROR", "type=" + exception.GetType().Name + " message=" + Sanitize(exception.Message));

        private void Write(string eventName, string details)
        {
            lock (sync)
            {
                string file = Path.GetFullPath(logFile);
                Directory.CreateDirectory(Path.GetDirectoryName(file)!);
                File.AppendAllText(file, $"{DateTimeOffset.UtcNow:O} | {eventName} | {details}{Environment.NewLine}");
            }
        }

        /// <summary>
        /// Carriage returns and line feeds become spaces, so a multi-line exception message stays
        /// on one log line.
        /// </summary>
        private static string Sanitize(string value) =>
            value.Replace("\r", " ", StringComparison.Ordinal).Replace("\n", " ", StringComparison.Ordinal);
    }
}
