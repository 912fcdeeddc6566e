/*
 * Runs the action on the WPF dispatcher thread: directly if already there or no dispatcher exists,
 * otherwise through a blocking Invoke, and drops it with no running application.
 */
using System;
using System.Windows;

namespace MainView.Helper
{
    public static class DispatcherService
    {
        public static void Invoke(Action action)
        {
            if (Application.Current == null)
            {
                return;
            }
            var dispatchObject = Application.Current.Dispatcher;
            if (dispatchObject == null || dispatchObject.CheckAccess())
            {
                action();
            }
            else
            {
                dispatchObject.Invoke(action);
            }
        }
    }
}
