using System;
using System.IO;

namespace CALBETEC.Mercury.Common
{
    /// <summary>
    /// Severity of a log line. The code uses several spellings of the same level, so the
    /// spellings share one value.
    /// </summary>
    public enum LogLevel
    {
        VERBOSE = 0,
        DEBUG_PLUS = 1,
        DEBUG = 2,
        Debug = DEBUG,
        INFO = 3,
        Info = INFO,
        INFORMATION = INFO,
        WARN = 4,
        ERROR = 5,
        Error = ERROR,
        FATAL = 6,
        Fatal = FATAL,
        FatalError = FATAL,
        CRITICAL = 7,
        EMERGENCY = 8
    }

    /// <summary>
    /// Writes plain text lines to Mercury.log in the Mercury application path. Each instance
    /// names the class that logs.
    /// </summary>
    public class Log
    {
        private const string LOG_FILE_NAME = "Mercury.log";
        private static readonly object _fileLock = new object();
        private string _name;

        public Log(Type type) : this(type.FullName)
        {
        }

        public Log(string name)
        {
            _name = name;
        }

        public void Write(LogLevel level, string message)
        {
            Write(level, message, (Exception)null);
        }

        /// <summary>
        /// The message is written as it is: it may hold braces.
        /// </summary>
        public void Write(LogLevel level, string message, Exception exception)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level + " " + _name + ": " + message;
            if (exception != null)
            {
                line += Environment.NewLine + exception;
            }
            try
            {
                lock (_fileLock)
                {
                    File.AppendAllText(LocalConfiguration.GetMercuryApplicationPath() + LOG_FILE_NAME, line + Environment.NewLine);
                }
            }
            catch
            {
                // Logging never stops the caller.
            }
        }

        public void Write(LogLevel level, string format, Exception exception, params object[] args)
        {
            Write(level, string.Format(format, args), exception);
        }

        public void Write(LogLevel level, string format, object arg0)
        {
            Write(level, string.Format(format, arg0), (Exception)null);
        }

        public void Write(LogLevel level, string format, object arg0, object arg1)
        {
            Write(level, string.Format(format, arg0, arg1), (Exception)null);
        }

        public void Write(LogLevel level, string format, object arg0, object arg1, object arg2)
        {
            Write(level, string.Format(format, arg0, arg1, arg2), (Exception)null);
        }

        public void Write(LogLevel level, string format, object arg0, object arg1, object arg2, object arg3)
        {
            Write(level, string.Format(format, arg0, arg1, arg2, arg3), (Exception)null);
        }
    }
}
