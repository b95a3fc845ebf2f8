using System;

namespace elvoTor
{
	/// <summary>
	/// This structure stores a single LogEntry item which contains a Time, a Type and some Text.
	/// </summary>
	public struct LogEntry
	{
		public LogTyp Typ;
		public string Text;
		public DateTime Time;

		/// <summary>
		/// Create a structure with the given informations
		/// </summary>
		/// <param name="typ">Typ of Log</param>
		/// <param name="text">Text of Log</param>
		public LogEntry(LogTyp typ, string text)
		{
			this.Typ = typ;
			this.Text = text;
			// Stamped at creation rather than when a logger writes it, so the list and the file
			// show the same time.
			this.Time = DateTime.Now;
		}

		public override string ToString()
		{
			return Typ.ToString() + ": " + Text;
		}
	}
}
