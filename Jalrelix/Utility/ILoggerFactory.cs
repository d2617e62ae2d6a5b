/*
 * Creates or returns a named logger behind the ILogger interface.
 */
namespace Jalrelix.Utility
{
    public interface ILoggerFactory
    {        
        ILogger GetLogger(string name);
    }
}
