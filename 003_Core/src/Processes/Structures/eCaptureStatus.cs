namespace Core.Processes.Structures
{
    public enum eCaptureStatus
    {
        Connected,
        NotConnected,
        Connecting,
        CaptureError,
        OpenError,
        StoppedByUser
    }

    public enum eDataStates
    {
        ClosedFile,
        UnfinishedFile,
        Memory
    };
}
