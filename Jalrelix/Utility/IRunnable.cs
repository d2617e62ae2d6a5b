/*
 * Contract for an object holding a single parameterless action.
 */
namespace Jalrelix.Utility
{
    public interface IRunnable
    {
        void Run();
    }
}
