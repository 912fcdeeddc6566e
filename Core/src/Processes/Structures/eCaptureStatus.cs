/*
 * Enumerates capture connection states, plus data states: closed file, unfinished file and memory.
 */
namespace Core.Processes.Structures
{
    public enum eCaptureStatus
    {
        Connected,
        NotConnected,
        Connecting,
        CaptureError,
        OpenError,
        StoppedByUser,
        GpsOnly
    }

    public enum eDataStates
    {
        ClosedFile,
        UnfinishedFile,
        Memory
    };
}
