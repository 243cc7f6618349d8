using System;
using UnityEngine;
using Object = UnityEngine.Object;


namespace ExitGames.Logging
{
    /// <summary>
    /// Easy-to-use logger that is run in Unity.
    /// </summary>
    public class UnityLogger : ILogger
    {
        /// <summary>
        /// All three levels start enabled. The repeated flag is only used to copy the same value
        /// into each level.
        /// </summary>
        public UnityLogger()
        {
            bool enable = true;
            IsErrorEnabled = enable;
            enable = enable;
            IsWarnEnabled = enable;
            IsDebugEnabled = enable;
        }

        #region implementation of ILogger

        /// <summary>
        /// Is the debug level enabled for the logger instance?
        /// </summary>
        public bool IsDebugEnabled { get; set; }

        /// <summary>
        /// Is the warn level enabled for the logger instance?
        /// </summary>
        public bool IsWarnEnabled { get; set; }

        /// <summary>
        /// Is the error level enabled for the logger instance?
        /// </summary>
        public bool IsErrorEnabled { get; set; }

        /// <summary>
        /// Logs an message object using the debug log level.
        /// </summary>
        /// <param name="message">The message object to log.</param>
        public void Debug(object message)
        {
            if (IsDebugEnabled)
            {
                UnityEngine.Debug.Log(message);
                GameLoggingManager.LogEvent(Convert.ToString(message), LogType.Log);
            }
        }

        /// <summary>
        /// Logs an message object using the debug log level.
        /// </summary>
        /// <param name="message">The message object to log.</param>
        /// <param name="exception">The exception to log, including its stack trace.</param>
        public void Debug(object message, Exception exception)
        {
            if (IsDebugEnabled)
            {
                UnityEngine.Debug.Log(message);
                UnityEngine.Debug.LogException(exception);
                GameLoggingManager.LogEvent(message + " " + exception, LogType.Exception);
            }
        }

        /// <summary>
        /// Logs an message string using the format provider and debug log level.
        /// </summary>
        /// <param name="format">A composite format string.</param>
        /// <param name="args">An Object array containing zero or more objects to format.</param>
        public void DebugFormat(string format, params object[] args)
        {
            if (IsDebugEnabled)
            {
                UnityEngine.Debug.Log(String.Format(format, args));
                GameLoggingManager.LogEvent(string.Format(format, args), LogType.Log);

            }
        }

        public void InfoFormat(string format, params object[] args)
        {
            if (IsDebugEnabled)
            {
                UnityEngine.Debug.Log(String.Format(format, args));
                GameLoggingManager.LogEvent(string.Format(format, args), LogType.Log);

            }
        }

        /// <summary>
        /// Logs an message string using the format provider and debug log level.
        /// </summary>
        /// <param name="provider">An object that supplies culture-specific formatting information.</param>
        /// <param name="format">A composite format string.</param>
        /// <param name="args">An Object array containing zero or more objects to format.</param>
        public void DebugFormat(IFormatProvider provider, string format, params object[] args)
        {
            if (IsDebugEnabled)
            {
                UnityEngine.Debug.Log(String.Format(provider, format, args));
                GameLoggingManager.LogEvent(string.Format(provider, format, args), LogType.Log);
            }
        }

        /// <summary>
        /// Logs an message object using the warn log level.
        /// </summary>
        /// <param name="message">The message object to log.</param>
        public void Warn(object message)
        {
            if (IsWarnEnabled)
            {
                UnityEngine.Debug.LogWarning(message);
                GameLoggingManager.LogEvent(Convert.ToString(message), LogType.Warning);
            }
        }

        /// <summary>
        /// Logs an message object using the warn log level.
        /// </summary>
        /// <param name="message">The message object to log.</param>
        /// <param name="exception">The exception to log, including its stack trace.</param>
        public void Warn(object message, Exception exception)
        {
            if (IsWarnEnabled)
            {
                UnityEngine.Debug.LogWarning(message + " " + exception);
                GameLoggingManager.LogEvent(message + " " + exception, LogType.Warning);
            }
        }

        /// <summary>
        /// Logs an message string using the warn log level.
        /// </summary>
        /// <param name="format">A composite format string.</param>
        /// <param name="args">An Object array containing zero or more objects to format.</param>
        public void WarnFormat(string format, params object[] args)
        {
            if (IsWarnEnabled)
            {
                UnityEngine.Debug.LogWarning(String.Format(format, args));
                GameLoggingManager.LogEvent(string.Format(format, args), LogType.Warning);
            }
        }

        /// <summary>
        /// Logs an message string using the format provider and warn log level.
        /// </summary>
        /// <param name="format">A composite format string.</param>
        /// <param name="args">An Object array containing zero or more objects to format.</param>
        public void WarnFormat(IFormatProvider provider, string format, params object[] args)
        {
            if (IsWarnEnabled)
            {
                UnityEngine.Debug.LogWarning(String.Format(provider, format, args));
                GameLoggingManager.LogEvent(string.Format(provider, format, args), LogType.Warning);
            }
        }

        /// <summary>
        /// Logs an message object using the error log level.
        /// </summary>
        /// <param name="message">The message object to log.</param>
        public void Error(object message)
        {
            if (IsErrorEnabled)
            {
                UnityEngine.Debug.LogError(message);
                GameLoggingManager.LogEvent(Convert.ToString(message), LogType.Error);
            }
        }

        /// <summary>
        /// Logs an message object using the error log level.
        /// </summary>
        /// <param name="message">The message object to log.</param>
        /// <param name="exception">The exception to log, including its stack trace.</param>
        public void Error(object message, Exception exception)
        {
            if (IsErrorEnabled)
            {
                // The string "Exception" is not a UnityEngine.Object, so no context is passed.
                // This overload skips GameLoggingManager.
                UnityEngine.Debug.LogException(exception, message as Object);
            }
        }

        /// <summary>
        /// Logs an message string using the error log level.
        /// </summary>
        /// <param name="format">A composite format string.</param>
        /// <param name="args">An Object array containing zero or more objects to format.</param>
        public void ErrorFormat(string format, params object[] args)
        {
            if (IsErrorEnabled)
            {
                UnityEngine.Debug.LogError(string.Format(format, args));
                GameLoggingManager.LogEvent(string.Format(format, args), LogType.Error);
            }
        }

        /// <summary>
        /// Logs an message string using the format provider and error log level.
        /// </summary>
        /// <param name="format">A composite format string.</param>
        /// <param name="args">An Object array containing zero or more objects to format.</param>
        public void ErrorFormat(IFormatProvider provider, string format, params object[] args)
        {
            if (IsErrorEnabled)
            {
                UnityEngine.Debug.LogError(String.Format(provider, format, args));
                GameLoggingManager.LogEvent(string.Format(provider, format, args), LogType.Error);
            }
        }

        #endregion
    }
}
