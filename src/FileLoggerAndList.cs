/*
 * Logs each entry twice: as a formatted line added to the global Log list, and as a line appended
 * to Log.txt in the application base directory.
 */
namespace elvoTor;

using System;
using System.IO;
using System.Windows;

public class FileLoggerAndList : ILogger
{
	private static readonly object _locker = new();

	private static readonly string filePath = string.Format("{0}{1}", AppDomain.CurrentDomain.BaseDirectory, "Log.txt");

	private StreamWriter Writer;

	public void NewMessage(LogEntry msg)
	{
		// Saving Log in Lsit
		try
		{
			// The list add runs outside the lock, and a failure here is shown in a message box
			// without stopping the file write below.
			Constants.GlobalVars.Log.Add(msg.Time.ToString("dd.MM.yyyy HH:mm:ss:fff") + " " + msg.Typ + ": " + msg.Text);
		}
		catch (Exception ex)
		{
			MessageBox.Show(ex.Message + Environment.NewLine + Environment.NewLine + ex.ToString());
		}

		// This lock is a static object of this class alone, and it is released in finally even
		// when the write fails.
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
