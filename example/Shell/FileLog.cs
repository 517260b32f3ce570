namespace Brimerel.MIP.UI.Shell
{
    using System;
    using System.IO;
    using Brimerel.MIP.Platform.Domain;

    /// <summary>
    /// The application log: one line per entry, appended to a text file.
    /// </summary>
    public class FileLog : ILog
    {
        private readonly object sync = new object();

        private readonly string path;

        /// <summary>
        /// Creates the log writing to the file (its folder is made when missing).
        /// </summary>
        public FileLog(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// Appends the entry: time, level, source, message and, when given, the exception.
        /// </summary>
        public void Write(LogLevel level, string message, Exception exception, string source)
        {
            var line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff}\t{1}\t{2}\t{3}", DateTime.Now, level, source, message);
            if (exception != null)
            {
                line += Environment.NewLine + exception;
            }

            lock (this.sync)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(this.path));
                File.AppendAllText(this.path, line + Environment.NewLine);
            }
        }
    }
}
