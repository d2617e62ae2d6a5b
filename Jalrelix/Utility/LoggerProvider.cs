/*
 * Static entry point for loggers that builds them through a factory set by SetFactory. A type's
 * logger is named by its short type name, without the namespace.
 */
using System;

namespace Jalrelix.Utility
{
    public class LoggerProvider
    {
        static ILoggerFactory m_factory;

        public static void SetFactory(ILoggerFactory factory)
        {
            m_factory = factory;
        }

        public static ILogger GetLogger(Type type)
        {
            return GetLogger(type.Name);
        }

        public static ILogger GetLogger(string name)
        {
            // When no factory has been set, the first request installs a log4net factory, and
            // later requests keep using it until SetFactory replaces it.
            if (m_factory == null)
            {                
                m_factory = new Log4NetLoggerFactory();
            }

            return m_factory.GetLogger(name);
        }            
    }
}
