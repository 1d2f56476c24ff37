using System;

namespace Grasshopper2.Doc.Migration
{
  /// <summary>
  /// An error raised while migrating a file.
  /// </summary>
  public sealed class MigrationException : Exception
  {
    /// <summary>
    /// Only a message is carried, with no inner exception, so the cause has to be written into the
    /// text.
    /// </summary>
    public MigrationException(string message) : base(message)
    {
    }
  }
}
