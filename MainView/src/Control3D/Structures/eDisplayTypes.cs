/*
 * Kinds of 3D panels; ChildControlView drags and zooms only the Display kind.
 */
namespace MainView.Control3D.Structures
{
    public enum eDisplayTypes
    {
        History, Settings, SpashScreen, Logo, Clock, Display, Live, Video, Line
    }
}
