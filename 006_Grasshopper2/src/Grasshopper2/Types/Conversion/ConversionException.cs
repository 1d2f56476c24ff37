/*
 * Records the source and target types of a failed conversion with its message; a null type becomes
 * the nested Unknown type, so From and To are never null.
 */
using System;

namespace Grasshopper2.Types.Conversion
{
  /// <summary>
  /// Exception thrown when value conversion fails.
  /// </summary>
  public sealed partial class ConversionException : Exception
  {
    public ConversionException(Type from, Type to, string message)
      : base(message)
    {
      From = from ?? typeof(ConversionException.Unknown);
      To   = to   ?? typeof(ConversionException.Unknown);
    }

    public Type From { get; }

    public Type To { get; }
  }
}
