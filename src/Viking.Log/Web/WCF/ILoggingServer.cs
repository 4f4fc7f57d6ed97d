/*
 * Defines a remote log sink that supports a tick-based ping and appending lines to a named file.
 */
namespace Viking.Log
{
    public interface ILoggingServer
    {
        long Ping(long dateTimeTicks);

        void Add(string fullFileName, string[] lines);
    }
}
