/*
 * Writes each log entry to standard output as time, type and text.
 */
namespace elvoTor;

using System;

public class ConsoleLogger : ILogger
{
	public void NewMessage(LogEntry msg)
	{
		Console.WriteLine(msg.Time.ToString("dd.MM.yyyy HH:mm:ss:fff") + " " + msg.Typ + ": " + msg.Text);
	}
}
