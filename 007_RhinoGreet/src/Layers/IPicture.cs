using Eto.Drawing;
using RhinoGreet.Models;

namespace RhinoGreet.Layers
{
  /// <summary>
  /// A picture that may animate through frames.
  /// </summary>
  public interface IPicture
  {
    /// <summary>
    /// When false, callers have no reason to advance frames.
    /// </summary>
    bool HasFrames { get; }
    void NextFrame();
  }
}
