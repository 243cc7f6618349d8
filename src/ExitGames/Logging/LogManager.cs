/*
 * Each GetCurrentClassLogger call builds a new UnityLogger, and none is cached.
 */
namespace ExitGames.Logging
{
    public static class LogManager
    {
        public static ILogger GetCurrentClassLogger()
        {
            return new UnityLogger();
        }
    }
}
