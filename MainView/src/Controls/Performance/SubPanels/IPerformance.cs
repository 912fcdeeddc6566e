/*
 * Contract for performance sub-panels that refresh themselves through Update.
 */
namespace MainView.Controls.Performance.SubPanels
{
    interface IPerformance
    {
        void Update();
    }
}
