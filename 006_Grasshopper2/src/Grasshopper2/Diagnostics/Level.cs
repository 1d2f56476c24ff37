using System;
using System.Collections.Generic;
using Grasshopper2.Doc;
using Grasshopper2.UI.Icon;

namespace Grasshopper2.Diagnostics
{
  /// <summary>
  /// List of known diagnostic levels.
  /// </summary>
  [Flags]
  public enum Level
  {
    /// <summary>
    /// Bit flags so levels can be combined into a mask; Density values such as 248 and 255 read as
    /// such masks.
    /// </summary>
    None = 0,

    /// <summary>Most basic informational message; these will appear at Density.Concise and above.</summary>
    Info = 1 << 0,

    /// <summary>High-level information about changes within Grasshopper.</summary>
    Event = 1 << 1,

    /// <summary>Relatively high-level time measurements and calculation durations in seconds.</summary>
    Timer = 1 << 2,

    /// <summary>Logs a message per object, notifying users of their existence and components affected</summary>
    Object = 1 << 3,

    /// <summary>Warning messages, minor things may be wrong but can be resolved.</summary>
    Warning = 1 << 4,

    /// <summary>Runtime messages of level Error.</summary>
    Error = 1 << 5,

    /// <summary>Runtime messages of level Exception.</summary>
    Exception = 1 << 6,

    /// <summary>
    /// Highest defined bit; Verbose at 255 covers bits zero through seven, which includes this one.
    /// </summary>
    Command = 1 << 7,
  }
}
