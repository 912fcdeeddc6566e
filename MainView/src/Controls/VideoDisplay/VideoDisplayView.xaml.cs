/*
 * Code-behind for the video display control. It shows the top control panel only while the mouse
 * is over it. It can also take a snapshot of its own public settable properties through reflection
 * and reapply them later. SaveProperties records the current int, bool and double values once.
 * RestoreProperties writes that same snapshot back, so it has an effect only after a save.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Input;

namespace MainView.Controls.VideoDisplay
{
    /// <summary>
    /// Interaktionslogik für VideoDisplayView.xaml
    /// </summary>
    public partial class VideoDisplayView : UserControl
    {
        /// <summary>
        /// Name/value pairs captured by SaveProperties; the list is never cleared, so every restore
        /// replays the first snapshot.
        /// </summary>
        List<Tuple<string, object>> _properties = new List<Tuple<string, object>>();
        private Type _type;
        /// <summary>
        /// Once this is true, further SaveProperties calls return at once.
        /// </summary>
        private bool _isSaved = false;

        public VideoDisplayView()
        {
            InitializeComponent();
            _type = typeof(VideoDisplayView);
        }

        /// <summary>
        /// Sizes the inner display element rather than the control itself, and draws a 1-unit gray
        /// border on the top and bottom edges only.
        /// </summary>
        public VideoDisplayView(int width, int height)
        {
            InitializeComponent();
            VideoDispl.Width = width;
            VideoDispl.Height = height;
            this.BorderThickness = new System.Windows.Thickness(0, 1, 0, 1);
            this.BorderBrush = System.Windows.Media.Brushes.Gray;
            _type = typeof(VideoDisplayView);
        }

        private void TopControlPanel_MouseEnter(object sender, MouseEventArgs e)
        {
            TopControlPanel.Visibility = System.Windows.Visibility.Visible;
        }

        private void TopControlPanel_MouseLeave(object sender, MouseEventArgs e)
        {
            TopControlPanel.Visibility = System.Windows.Visibility.Hidden;
        }
        public void SaveProperties()
        {
            if (_isSaved)
                return;
            Console.WriteLine("Start properties");
            PropertyInfo[] propertiesInfo = _type.GetProperties(BindingFlags.Instance | BindingFlags.Public | System.Reflection.BindingFlags.SetProperty);
            foreach (PropertyInfo p in propertiesInfo)
            {
                if (p.GetSetMethod() != null)
                {
                    object pVal = p.GetValue(this);
                    if (pVal != null)
                    {
                        // The exact runtime type is compared, so enums, strings, brushes and other
                        // reference values are not captured; null values were already skipped
                        // above.
                        if (pVal.GetType() == typeof(int) || pVal.GetType() == typeof(bool) || pVal.GetType() == typeof(double))
                        {
                            _properties.Add(new Tuple<string, object>(p.Name, pVal));
                        }
                    }
                }
            }
            _isSaved = true;
        }

        public void RestoreProperties()
        {
            foreach (Tuple<string, object> t in _properties)
            {
                PropertyInfo p = this.GetType().GetProperty(t.Item1);
                object currVal = p.GetValue(this, null);
                var conCurrVal = Convert.ChangeType(currVal, p.PropertyType);
                var conNewVal = Convert.ChangeType(t.Item2, p.PropertyType);
                Console.WriteLine(p.Name + ":" + currVal + " != " + t.Item2);
                // Each property is set separately, so a setter that throws only skips that
                // property and the rest are still restored.
                try
                {
                    p.SetValue(this, t.Item2);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
            }
        }
    }
}
