using System;
using Eto.Drawing;
using JetBrains.Annotations;

namespace Grasshopper2.UI.Flex
{
  /// <summary>
  /// Arguments used for <see cref="IFlexControl.Draw"/> event.
  /// </summary>
  [PublicAPI]
  public class ControlDrawEventArgs : EventArgs
  {
    /// <summary>
    /// Created once in the constructor, so every handler of one draw event shares the same
    /// projection state on the same graphics.
    /// </summary>
    private readonly ControlGraphics _graphics;

    /// <summary>
    /// Create a new instance of event arguments for the draw event.
    /// </summary>
    /// <param name="control">Associated control.</param>
    /// <param name="graphics">Eto graphics.</param>
    public ControlDrawEventArgs(IFlexControl control, Graphics graphics)
    {
      // Both arguments are checked before anything is assigned, so a failed construction never
      // produces args with a half-built graphics wrapper.
      if (control is null)
        throw new ArgumentNullException(nameof(control));
      if (graphics is null)
        throw new ArgumentNullException(nameof(graphics));
      Control = control;
      // The wrapper starts in control space and does not own the Eto graphics, so it never
      // disposes it.
      _graphics = new ControlGraphics(control, graphics);
    }

    /// <summary>
    /// Control that will have its <see cref="IFlexControl.Draw"/> event dispatched.
    /// </summary>
    public IFlexControl Control { get; }

    /// <summary>
    /// Graphics associated with the control, in both control and content space.
    /// </summary>
    public ControlGraphics Graphics => _graphics;
  }
}
