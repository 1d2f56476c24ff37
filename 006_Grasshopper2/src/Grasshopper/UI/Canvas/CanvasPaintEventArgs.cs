using Grasshopper.UI.Flex;
using Grasshopper.UI.Skinning;

namespace Grasshopper.UI.Canvas {
  /// <summary>
  /// Represents the arguments of a Paint event.
  /// </summary>
  public class CanvasPaintEventArgs : System.EventArgs {
    /// <summary>
    /// Initialises a new instance of the <see cref="CanvasPaintEventArgs"/> class.
    /// </summary>
    /// <param name="canvas">Instance of the control this operation applies to.</param>
    /// <param name="graphics">Graphics object for painting.</param>
    /// <param name="skin">Visual style to use.</param>
    public CanvasPaintEventArgs(Canvas canvas, ControlGraphics graphics, Skin skin) {
      // All three arguments are required; any null throws ArgumentNullException before the event
      // is raised, so handlers never need to null-check Skin, Canvas or Graphics.
      Skin = skin ?? throw new System.ArgumentNullException(nameof(skin));
      // The checks run in the order skin, canvas, graphics, so when several are null the exception
      // names skin first.
      Canvas = canvas ?? throw new System.ArgumentNullException(nameof(canvas));
      Graphics = graphics ?? throw new System.ArgumentNullException(nameof(graphics));
    }

    /// <summary>
    /// Gets the Skin valid for this paint operation.
    /// </summary>
    public Skin Skin { get; }

    /// <summary>
    /// Gets the associated <see cref="Canvas"/> that is being painted.
    /// </summary>
    public Canvas Canvas { get; }

    /// <summary>
    /// Gets the specialised <see cref="ControlGraphics"/> object representing the
    /// render target for this operation.
    /// </summary>
    public ControlGraphics Graphics { get; }
  }
}
