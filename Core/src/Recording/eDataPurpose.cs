/*
 * Enumerates data purposes: display, training, analysis and history.
 */
namespace Core.Recording
{
    public enum eDataPurpose
    {
        Display,
        ForTraining,
        Analysis,
        History
    }
}
