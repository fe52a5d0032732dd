using System;
using System.IO;

namespace GaldaRia
{
    /// <summary>
    /// Writes one timestamped line per call to standard output and to GaldaRia.log beside the
    /// executable. Callers run on the UI thread, socket callbacks and worker threads.
    /// </summary>
    public static class Log
    {
        private static readonly object Sync = new object();
        private static readonly string FilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GaldaRia.log");

        public static void WriteLine(LogLevel level, string message, Exception exception = null)
        {
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}";
            if (exception != null)
            {
                line += Environment.NewLine + exception;
            }
            lock (Sync)
            {
                Console.WriteLine(line);
                try
                {
                    File.AppendAllText(FilePath, line + Environment.NewLine);
                }
                catch (IOException)
                {
                    // The console still has the line when the file can't be written.
                }
            }
        }
    }
}
