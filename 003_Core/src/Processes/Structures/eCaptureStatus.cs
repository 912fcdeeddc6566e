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
        GpsOnly,
        Show,
        Selected,
        Offline,
        Error
    }

    public enum eDataStates
    {
        ClosedFile,
        UnfinishedFile,
        Memory
    };
}
