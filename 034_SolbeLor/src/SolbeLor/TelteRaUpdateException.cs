/*
 * An exception type whose constructors pass the message, inner exception or serialized state
 * straight to the base Exception.
 */
using System;

namespace SolbeLor
{
  [Serializable]
  public class TelteRaUpdateException : Exception
  {
    public TelteRaUpdateException() { }

    public TelteRaUpdateException(string message) : base(message) { }

    public TelteRaUpdateException(string message, Exception inner) : base(message, inner) { }

    /// <summary>
    /// Rebuilds an instance from serialized data.
    /// </summary>
    protected TelteRaUpdateException(System.Runtime.Serialization.SerializationInfo info,
      System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
  }
}
