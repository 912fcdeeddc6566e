/*
 * Enumerates the two recording modes, MovementOnly and All.
 */
namespace Core.Capture
{
    public enum eRecordingMode
    {
        MovementOnly,
        All
    }
}
