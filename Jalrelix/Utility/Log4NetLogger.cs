/*
 * Adapts log4net to ILogger: the constructor fetches the named log4net logger, and each severity
 * method passes the message on to the matching log4net call. The name is kept in a field but not
 * read again here.
 */
namespace Jalrelix.Utility
{
    public class Log4NetLogger : ILogger
    {
        string m_name;
        log4net.ILog m_logger;

        public Log4NetLogger(string name)
        {
            m_name = name;
            m_logger =log4net.LogManager.GetLogger(name);
        }

        #region ILogger Members

        public void Debug(object message)
        {
            m_logger.Debug(message);            
        }

        public void Info(object message)
        {
            m_logger.Info(message);
        }

        public void Warn(object message)
        {
            m_logger.Warn(message);
        }

        public void Error(object message)
        {
            m_logger.Error(message);
        }

        public void Fatal(object message)
        {
            m_logger.Fatal(message);
        }

        #endregion
    }
}
