/*
 * Passes NModbus log messages on through a .NET event; with no subscriber, the messages are
 * dropped.
 */
namespace NModbus.Logging
{
    /// <summary>
    /// Modbus logger that raises MessageLogged for each message at or above its level.
    /// </summary>
    public class WithEventsModbusLogger : IModbusLogger
    {
        public delegate void MessageLoggedDelegate(LoggingLevel level, string message);

        public event MessageLoggedDelegate MessageLogged;

        public LoggingLevel MinimumLoggingLevel { get; set; }

        public WithEventsModbusLogger(LoggingLevel minimumLoggingLevel)
        {
            MinimumLoggingLevel = minimumLoggingLevel;
        }

        public bool ShouldLog(LoggingLevel level)
        {
            // This relies on the numeric order of LoggingLevel. With Warning (3) as the minimum,
            // Debug (1) is dropped and Error (4) is raised. A new MinimumLoggingLevel applies from
            // the next call.
            return level >= MinimumLoggingLevel;
        }

        public void Log(LoggingLevel level, string message)
        {
            if (ShouldLog(level))
                MessageLogged?.Invoke(level, message);
        }
    }
}
