using System;

namespace Grasshopper2.Diagnostics
{
	/// <summary>
	/// Thrown when an exception has been written to the log.
	/// </summary>
	public class LoggedException : Exception
	{
		/// <summary>
		/// Gets the function or process in which this exception occurred.
		/// </summary>
		public string Context { get; }

		/// <summary>
		/// Initialises a new instance of the <see cref="LoggedException"/> class.
		/// </summary>
		/// <param name="context">This exception context.</param>
		/// <param name="format">Message format string.</param>
		/// <param name="arguments">Optional message arguments.</param>
		public LoggedException(string context, string format, params object[] arguments)
			: this(context, string.Format(format, arguments))
		{
		}

		/// <summary>
		/// Initialises a new instance of the <see cref="LoggedException"/> class.
		/// </summary>
		/// <param name="context">This exception context.</param>
		/// <param name="message">Exception message.</param>
		public LoggedException(string context, string message)
			: base(message)
		{
			// Context is stored as given and may be null.
			Context = context;
		}
	}
}
