/*
 * Shows each log entry as a timestamped line in a modal message box.
 */
using System.Windows;

namespace elvoTor
{
	public class MessageBoxLogger : ILogger
	{
		public void NewMessage(LogEntry msg)
		{
			MessageBox.Show(msg.Time.ToString("dd.MM.yyyy HH:mm:ss:fff") + " " + msg.Typ + ": " + msg.Text);
		}
	}
}
