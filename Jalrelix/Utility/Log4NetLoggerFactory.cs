namespace Jalrelix.Utility
{
    /// <summary>
    /// Hands out loggers backed by log4net; the default factory of LoggerProvider.
    /// </summary>
    public class Log4NetLoggerFactory : ILoggerFactory
    {
        #region ILoggerFactory Members

        public ILogger GetLogger(string name)
        {
            return new Log4NetLogger(name);
        }

        #endregion
    }
}
