/*
 * Holds one shared QueueProcessor, and the static constructor routes every exception that the
 * initial processor reports through ErrorEvent to ErrorHandler.Handle.
 */
using System;

namespace MainView
{
    public static class UIStatic
    {
        public static Lib.Processors.QueueProcessor Processor { get; set; } = new Lib.Processors.QueueProcessor(3, false);

        static UIStatic()
        {
            Processor.ErrorEvent += OnErrorEvent;
        }

        private static void OnErrorEvent(object sender, Exception e)
        {
            Exceptions.ErrorHandler.Handle(e, true);
        }
    }
}
