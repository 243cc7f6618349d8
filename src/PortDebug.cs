using System;
using UnityEngine;

/// <summary>
/// This is a wrapper for Unity's Debug.Log calls so we can filter logs.
/// </summary>
public static class PortDebug
{
    private static ExitGames.Logging.ILogger m_loggerInstance = ExitGames.Logging.LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Logs message to the Unity Console. 
    /// </summary>
    /// <param name="message">String or object to be converted to string representation for display.</param>
    public static void Log(object message)
    {
        m_loggerInstance.Debug( message );
    }

    /// <summary>
    /// Logs message to the Unity Console.  
    /// </summary>
    /// <param name="message">String or object to be converted to string representation for display.</param>
    /// <param name="context">Object to which the message applies.</param>
    public static void Log(object message, UnityEngine.Object context)
    {
        m_loggerInstance.Debug( message );
    }

    public static void LogFormat(string format, params object[] args)
    {
        m_loggerInstance.DebugFormat( format, args );
    }


    public static void LogFormat(IFormatProvider provider, string format, params object[] args)
    {
        m_loggerInstance.DebugFormat( provider, format, args );
    }

    /// <summary>
    /// Logs a warning message to the Unity Console.  
    /// </summary>
    /// <param name="message">String or object to be converted to string representation for display.</param>
    public static void LogWarning(object message)
    {
        m_loggerInstance.Warn( message );
    }


    /// <summary>
    /// Logs a warning message to the Unity Console.  
    /// </summary>
    /// <param name="message">String or object to be converted to string representation for display.</param>
    /// <param name="context">Object to which the message applies.</param>
    public static void LogWarning(object message, UnityEngine.Object context)
    {
        m_loggerInstance.Warn( message );
    }

    public static void LogWarningFormat(string format, params object[] args)
    {
        m_loggerInstance.WarnFormat( format, args );
    }


    public static void LogWarningFormat(IFormatProvider provider, string format, params object[] args)
    {
        m_loggerInstance.WarnFormat( provider, format, args );
    }

    /// <summary>
    /// Logs a message to the Unity Console.  
    /// </summary>
    /// <param name="message">String or object to be converted to string representation for display.</param>
    public static void LogError(object message)
    {
        m_loggerInstance.Error( message );
    }


    /// <summary>
    /// Logs a message to the Unity Console.  
    /// </summary>
    /// <param name="message">String or object to be converted to string representation for display.</param>
    /// <param name="context">Object to which the message applies.</param>
    public static void LogError(object message, UnityEngine.Object context)
    {
        m_loggerInstance.Error( message );
    }

    public static void LogErrorFormat(string format, params object[] args)
    {
        m_loggerInstance.ErrorFormat( format, args );
    }


    public static void LogErrorFormat(IFormatProvider provider, string format, params object[] args)
    {
        m_loggerInstance.ErrorFormat( provider, format, args );
    }

    /// <summary>
    /// Goes through Error(object, Exception). In UnityLogger that overload writes only to the Unity
    /// console and queues nothing for the logging server.
    /// </summary>
    public static void LogException(Exception e)
    {
        m_loggerInstance.Error( "Exception", e);
    }
}
