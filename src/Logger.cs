/*
 * Static front for logging: Log wraps the text in a timestamped LogEntry and passes it to the
 * single ILogger set by SetLogger. Until one is set, or if it is set to null, messages are
 * dropped.
 */
namespace elvoTor;

public sealed class Logger
{
	private static readonly Logger log = new();

	private ILogger _logger;

	public static void Log(LogTyp typ, string msg)
	{
		log.NewMessage(typ, msg);
	}

	public static void SetLogger(ILogger logger)
	{
		log._logger = logger;
	}

	private void NewMessage(LogTyp typ, string msg)
	{
		LogEntry message = new(typ, msg);
		if (_logger != null)
		{
			_logger.NewMessage(message);
		}
	}
}
