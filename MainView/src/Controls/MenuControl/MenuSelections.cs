/*
 * Menu entries a user can pick from the menu control.
 */
namespace MainView.Controls.MenuControl
{
    public enum MenuSelections
    {
        Back, History, Live, Fullscreen, Settings, Main, Information
    }
}
