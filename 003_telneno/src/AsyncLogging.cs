/*
 * Wraps a single log4net logger in static helpers. Configure loads "<name>.config" and keeps
 * watching it, then sets IsInit. Each Log*Async method hands one logger call to the thread pool
 * and returns at once. Since they return void, callers get no task to wait on.
 */
using log4net;
using System;
using System.IO;
using System.Threading.Tasks;

namespace telneno
{
    public static class AsyncLogging
    {
        /// <summary>
        /// Logger
        /// </summary>
        static readonly ILog _log = LogManager.GetLogger(typeof(AsyncLogging));
        /// <summary>
        /// Set only by Configure, so callers can check it and configure lazily before their first
        /// log call.
        /// </summary>
        public static bool IsInit { get; private set; } = false;

        /// <summary>
        /// Configure the log
        /// </summary>
        /// <param name="sFileName">Name of the configuration file</param>
        public static void Configure(string sFileName = "log4net")
        {
            // With the default name this reads "log4net.config", resolved against the current
            // directory. Later edits to that file are applied without a restart.
            log4net.Config.XmlConfigurator.ConfigureAndWatch(new FileInfo(sFileName + ".config"));
            IsInit = true;
        }

        /// <summary>
        /// As an extension on Exception it can be called as ex.LogErrorAsync(...), logging the
        /// exception alongside the optional message.
        /// </summary>
        public static async void LogErrorAsync(this Exception ex, string message = "")
        {
            await Task.Run(() =>
            {
                _log.Error(message, ex);
            });
        }

        public static async void LogErrorAsync(string message)
        {
            await Task.Run(() =>
            {
                _log.Error(message);
            });
        }

        public static async void LogInfoAsync(string message)
        {
            await Task.Run(() =>
            {
                _log.Info(message);
            });
        }

        public static async void LogWarnAsync(string message)
        {
            await Task.Run(() =>
            {
                _log.Warn(message);
            });
        }

        public static async void LogDebugAsync(string message)
        {
            await Task.Run(() =>
            {
                _log.Debug(message);
            });
        }

        public static async void LogFatalAsync(string message)
        {
            await Task.Run(() =>
            {
                _log.Fatal(message);
            });
        }
    }
}
