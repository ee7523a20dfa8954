/*
 * A single start and stop contract shared by every watcher.
 */
namespace TTBackgroundGuard.Watcher
{
    public interface IGenericWatcher
    {
        void Start();
        void Stop();
    }
}
