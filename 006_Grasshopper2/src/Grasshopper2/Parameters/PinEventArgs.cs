using System;

namespace Grasshopper2.Parameters;

/// <summary>
/// Event arguments for events raised by an <see cref="IPin"/>.
/// </summary>
public sealed class PinEventArgs : EventArgs
{
  public PinEventArgs(IPin pin, int index)
  {
    // Null pin is rejected; the index is stored as given without range checks.
    Pin = pin ?? throw new ArgumentNullException(nameof(pin));
    Index = index;
  }

  /// <summary>
  /// Gets the pin.
  /// </summary>
  public IPin Pin { get; }
  /// <summary>
  /// Gets the index.
  /// </summary>
  public int Index { get; }
}
