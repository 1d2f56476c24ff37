/*
 * Holds one immutable diagnostics record: a time stamp, a Level and a message text that is never
 * null.
 */
using System;

namespace Grasshopper.Diagnostics
{
  /// <summary>
  /// A simple readonly diagnostics log entry.
  /// </summary>
  public sealed class Entry
  {
    public Entry(DateTime stamp, Level kind, string message)
    {
      // A null message is stored as an empty string.
      if (message == null)
      {
        message = string.Empty;
      }

      TimeStamp = stamp;
      Kind = kind;
      Message = message;
    }

    public DateTime TimeStamp { get; }

    public Level Kind { get; }

    public string Message { get; }
  }
}
