using System;
using System.IO;

namespace DicomViewer.Logic.Common
{
    public static class LogHelper
    {
        /// <summary>
        /// The log sits in a Logs folder beside the program, one file a day.
        /// </summary>
        public static readonly string LogFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");

        private static readonly object logLock = new object();

        /// <summary>
        /// Appends the time, the message and the exception to the day's log file. A log that cannot
        /// be written is dropped, so writing it never breaks the caller.
        /// </summary>
        public static void WriteLog(string message, Exception ex)
        {
            lock (logLock)
            {
                try
                {
                    Directory.CreateDirectory(LogFolder);
                    File.AppendAllText(Path.Combine(LogFolder, DateTime.Now.ToString("yyyy-MM-dd") + ".log"),
                        string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}{2}{3}{2}", DateTime.Now, message, Environment.NewLine, ex));
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
