/*
 * Contract for one colour model in the picker. It holds a current colour, exposes it as three
 * channels that can be read and written, handles mouse input and draws itself into given bounds.
 */
using Eto.Drawing;
using Grasshopper.Types.Colour;

namespace Grasshopper.UI.ColourPicker.Models
{
  public interface IColourSpace
  {
    Nomen Nomen { get; }
    Icon.IIcon Icon { get; }
    string Format { get; }
    Colour Colour { get; }
    void SetColour(Colour colour);
    NamedPalette Filter { get; set; }
    /// <summary>
    /// The returned object matches the motionData parameter of the move and up calls that follow.
    /// </summary>
    object RespondToMouseDown(PointF mouse, Eto.Forms.MouseButtons buttons);
    void RespondToMouseMove(object motionData, PointF mouse, Eto.Forms.MouseButtons buttons, Eto.Forms.Keys keys);
    void RespondToMouseUp(object motionData, PointF mouse, Eto.Forms.MouseButtons buttons, Eto.Forms.Keys keys);
    void GetChannels(out UiNumber channel1, out UiNumber channel2, out UiNumber channel3);
    void SetChannels(UiNumber channel1, UiNumber channel2, UiNumber channel3);
    void Draw(Context context, RectangleF bounds, ColourModelVisuals visuals);
  }
}
