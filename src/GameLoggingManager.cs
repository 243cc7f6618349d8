using UnityEngine;

/// <summary>
/// Queues log lines for the logging server through the running NetworkLogging.
/// </summary>
static class GameLoggingManager
{
    /// <summary>
    /// The running NetworkLogging; it registers itself in Awake.
    /// </summary>
    public static NetworkLogging NetworkLogging;

    /// <summary>
    /// With no NetworkLogging running, the line is dropped.
    /// </summary>
    public static void LogEvent(string message, LogType type)
    {
        NetworkLogging networkLogging = GameLoggingManager.NetworkLogging;
        if (networkLogging != null)
        {
            networkLogging.LogEvent(message, type);
        }
    }
}
