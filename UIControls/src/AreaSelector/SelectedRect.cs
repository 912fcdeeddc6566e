using System.Windows;

namespace UIControls.AreaSelector
{
    /// <summary>
    /// An area selected on an image, in image pixels
    /// </summary>
    public class SelectedRect
    {
        /// <summary>
        /// Top left corner and size on the AreaSelector canvas, in image pixels.
        /// </summary>
        public Rect Rectangle { get; set; }
    }
}
