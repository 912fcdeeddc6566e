/*
 * Keeps one shared queue processor, created at type initialization with the arguments 3 and false.
 * The static constructor sends every error it reports to the error handler, with the flag set to
 * true.
 */
using Core.CoreInterface;
using Logger;
using System;

namespace MainView
{
    public class TaggerStatic
    {
        public TaggerStatic()
        {
        }

        public static Lib.Processors.QueueProcessor Processor { get; set; } = new Lib.Processors.QueueProcessor(3, false);

        static TaggerStatic()
        {
            Processor.ErrorEvent += OnErrorEvent;
        }

        private static void OnErrorEvent(object sender, Exception e)
        {
            Exceptions.ErrorHandler.Handle(e, true);
        }
    }
}
