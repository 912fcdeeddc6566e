using System.Windows;
using System.Windows.Data;

namespace Tools
{
    /// <summary>
    /// Binds controls created in code to their view models
    /// </summary>
    public static class FrameworkBinding
    {
        /// <summary>
        /// Binds dp of target to path of source. A missing dp (the control has no such property) is skipped.
        /// </summary>
        public static void CreateBinding(object source, string path, DependencyObject target, DependencyProperty dp, BindingMode mode)
        {
            if (dp == null)
            {
                return;
            }

            Binding binding = new Binding(path)
            {
                Source = source,
                Mode = mode
            };
            // This replaces any binding already set on dp of target.
            BindingOperations.SetBinding(target, dp, binding);
        }

        /// <summary>
        /// The control binds its own members to source
        /// </summary>
        public static void CreateBinding(object source, FrameworkElement target)
        {
            // Bindings without an explicit source, on target and on the descendants that inherit
            // this context, resolve against source.
            target.DataContext = source;
        }
    }
}
