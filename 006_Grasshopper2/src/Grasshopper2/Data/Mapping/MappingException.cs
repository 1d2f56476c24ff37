using System;

namespace Grasshopper2.Data.Mapping
{
  /// <summary>
  /// Exception thrown when a map or mapping description is invalid.
  /// </summary>
  public class MappingException : Exception
  {
    /// <summary>
    /// Carries only a message; parse failures of maps and mappings both use it.
    /// </summary>
    public MappingException(string message) : base(message)
    {
    }
  }
}
