/*
 * Immutable pair of a message size and an elapsed time, both set only in the constructor.
 */
namespace Torrador.DeviceManager.Comms;

public class LinkTestedEventArgs : EventArgs
{
    public LinkTestedEventArgs(int messageSize, TimeSpan timeTaken)
    {
        MessageSize = messageSize;
        TimeTaken = timeTaken;
    }

    public int MessageSize { get; }
    public TimeSpan TimeTaken { get; }
}
