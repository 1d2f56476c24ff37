using Grasshopper.UI.Flex;
using Grasshopper.UI.Skinning;

namespace Grasshopper.UI.Canvas {
  /// <summary>
  /// Represents the arguments for a canvas background paint edit operation.
  /// This is mainly used to replace the default canvas painting behaviour.
  /// </summary>
  public sealed class CanvasBackgroundPaintEventArgs : CanvasPaintEventArgs {
    /// <summary>
    /// Initialises a new instance of the <see cref="CanvasBackgroundPaintEventArgs"/> class.
    /// </summary>
    /// <param name="canvas">The canvas control.</param>
    /// <param name="graphics">The graphics object for drawing.</param>
    /// <param name="skin">The skin for styling.</param>
    public CanvasBackgroundPaintEventArgs(
      Canvas canvas, ControlGraphics graphics, Skin skin) :
      base(canvas, graphics, skin) { }

    /// <summary>
    /// Gets a value indicating whether the default painting has been overridden.
    /// </summary>
    public bool DefaultOverridden { get; private set; }

    /// <summary>
    /// Overrides the default painting behaviour.
    /// </summary>
    public void OverrideDefaultPainting() {
      // This is a one-way latch: nothing shown here resets it, so once a handler calls it the
      // default painting stays overridden for the rest of this event's lifetime.
      DefaultOverridden = true;
    }
  }
}
