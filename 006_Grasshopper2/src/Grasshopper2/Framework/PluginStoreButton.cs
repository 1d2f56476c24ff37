using Eto.Drawing;

namespace Grasshopper2.Framework
{
  /// <summary>
  /// A text button to paint in a row of the Plugin Store tree grid.
  /// </summary>
  public sealed class PluginStoreButton
  {
    /// <summary>
    /// Null kind or text becomes empty, so consumers never see null there; data may stay null.
    /// </summary>
    public PluginStoreButton(string kind, string text, Color colour, object data, int width)
    {
      // Height and position stay zero until a control lays the button out.
      Bounds = new RectangleF(0, 0, width, 0);
      Colour = colour;
      Kind = kind ?? string.Empty;
      Text = text ?? string.Empty;
      Data = data;
    }
    /// <summary>
    /// The position and dimension of this button.  Only the width is set until
    /// a control has assigned a value.
    /// </summary>
    public RectangleF Bounds { get; internal set; }
    /// <summary>
    /// The user-facing string which labels this instance's button.
    /// </summary>
    public string Text { get; }
    /// <summary>
    /// An identifier used to help software distinguish between different types
    /// of buttons.
    /// </summary>
    public string Kind { get; }
    public Color Colour { get; }
    /// <summary>
    /// An optional piece of additional data to be associated with this instance's
    /// button.
    /// </summary>
    public object Data { get; }
  }
}
