using System;

namespace GrasshopperIO
{
  /// <summary>
  /// Thrown when stored data cannot be restored into the object that reads it.
  /// </summary>
  public class StorableException : Exception
  {
    public StorableException(string message)
      : base(message)
    {
    }
  }
}
