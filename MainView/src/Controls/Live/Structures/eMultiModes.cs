/*
 * Whether multi-view shows all sources or only active ones.
 */
namespace MainView.Controls.Live.Structures
{
    public enum eMultiModes
    {
        ShowAll, ShowActive
    }
}
