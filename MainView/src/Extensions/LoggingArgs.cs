/*
 * Carries one log message string as a settable property.
 */
namespace MainView.Extensions
{
    public class LoggingArgs
    {
        public string LoggingString { get; set; }
    }
}
