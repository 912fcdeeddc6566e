/*
 * Status values for a display's update: ready, pending, empty or reset.
 */
namespace MainView.Controls.Display
{
    public enum UpdateStatus
    {
        Ready,
        Pending,
        Empty,
        Reseted
    }
}
