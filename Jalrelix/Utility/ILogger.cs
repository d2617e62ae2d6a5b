/*
 * Logging contract with one method for each severity, from debug to fatal.
 */
namespace Jalrelix.Utility
{
    public interface ILogger
    {
        void Debug(object message);
        void Info(object messsage);
        void Warn(object message);
        void Error(object message);
        void Fatal(object message);
    }
}
