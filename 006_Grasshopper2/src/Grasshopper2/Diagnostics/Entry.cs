using System;

namespace Grasshopper2.Diagnostics
{
	/// <summary>
	/// Represents an entry in the log file.
	/// </summary>
	public sealed class Entry
	{
		/// <summary>
		/// Gets the time stamp of this record.
		/// </summary>
		public DateTime TimeStamp { get; }

		/// <summary>
		/// Gets the record kind or level.
		/// </summary>
		public Level Kind { get; }

		/// <summary>
		/// Gets the message contents of this log entry.
		/// </summary>
		public string Message { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="Entry"/> class.
		/// </summary>
		/// <param name="stamp">Time stamp of this record.</param>
		/// <param name="kind">Record type.</param>
		/// <param name="message">Message contents.</param>
		public Entry(DateTime stamp, Level kind, string message)
		{
			// A null message is stored as empty, so Message is never null.
			if (message == null) { message = string.Empty; }
			TimeStamp = stamp;
			Kind = kind;
			Message = message;
		}
	}
}
