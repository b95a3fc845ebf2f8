/*
 * Appends each log entry as a timestamped line to Log.txt in the application base directory,
 * opening and closing the file for every message. The static lock serializes writes across all
 * instances. A write failure is shown in a message box instead of being thrown.
 */
using System;
using System.IO;
using System.Windows;

namespace elvoTor
{
    public class FileLogger : ILogger
	{
		private static readonly object _locker = new();
		private static string filePath = AppDomain.CurrentDomain.BaseDirectory + "Log.txt";
		private StreamWriter Writer;

		public void NewMessage(LogEntry msg)
		{
			System.Threading.Monitor.Enter(_locker);
			try
			{
				using (Writer = File.AppendText(filePath))
				{
					Writer.WriteLine(msg.Time.ToString("dd.MM.yyyy HH:mm:ss:fff") + " " + msg.Typ + ": " + msg.Text);

					Writer.Flush();
					Writer.Close();
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message + Environment.NewLine + Environment.NewLine + ex.ToString());
			}
			finally
			{
				System.Threading.Monitor.Exit(_locker);
			}
		}
	}
}
