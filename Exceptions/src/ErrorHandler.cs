/*
 * Logs each handled exception, then optionally forwards it to static event subscribers.
 */
using Logger;
using System;

namespace Exceptions
{
    public class ErrorHandler
    {
        public static event EventHandler<Exception> ExceptionRaisedEvent;

        public static void Handle(Exception ex, bool isShow = false)
        {
            Logging.Log(ex);
            // Nothing is raised without subscribers or when isShow is false; logging already
            // happened.
            if (ExceptionRaisedEvent == null || !isShow)
                return;
            ExceptionRaisedEvent.Invoke(null, ex);
        }
    }
}
