// Stands in for the outside library's loggers: a text file logger and the library's own log hook.
using System;
using System.IO;
using System.Text;

namespace RALMEDEX.Utilities.Logging
{
    /// <summary>
    /// Appends time-stamped messages to one file, opened per message so that several loggers can
    /// share it. A new file starts with LogStartMessage; the old one is kept as "path.old" when
    /// the next message would pass the size cap.
    /// </summary>
    public class TextLogger
    {
        private static readonly object FileLock = new object();
        private readonly string _path;
        private readonly Action<Exception> _onError;
        private readonly long _maxBytes;

        public TextLogger(string path, Action<Exception> onError, long maxBytes)
        {
            _path = path;
            _onError = onError;
            _maxBytes = maxBytes;
        }

        public string LogStartMessage { get; set; }

        public void LogMessage(string message)
        {
            try
            {
                string entry = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + message + Environment.NewLine;
                lock (FileLock)
                {
                    FileInfo file = new FileInfo(_path);
                    if (file.Exists && file.Length > 0 && file.Length + Encoding.UTF8.GetByteCount(entry) > _maxBytes)
                    {
                        File.Delete(_path + ".old");
                        File.Move(_path, _path + ".old");
                    }
                    using (FileStream stream = new FileStream(_path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
                    using (StreamWriter writer = new StreamWriter(stream))
                    {
                        if (stream.Length == 0)
                            writer.Write(LogStartMessage);
                        writer.Write(entry);
                    }
                }
            }
            catch (Exception ex)
            {
                _onError?.Invoke(ex);
            }
        }
    }

    /// <summary>
    /// The library logs through Writer, which the program sets; with no writer nothing is logged.
    /// </summary>
    public static class APILogger
    {
        public static Action<string> Writer { get; set; }

        public static void Log(string message)
        {
            Writer?.Invoke(message);
        }

        public static void Log(Exception ex)
        {
            Log(ex.ToString());
        }
    }
}
