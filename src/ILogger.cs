/*
 * Declares the log sink contract and its two log levels.
 */
namespace elvoTor
{
    public interface ILogger
    { void NewMessage(LogEntry msg);
    }

    public enum LogTyp { Error=0, Info=1  };
}
