/*
 * Contract for one colour model in the picker, holding a current Colour that can be set directly
 * or as three UiNumber channels, and drawn into given bounds.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.UI.Icon;

namespace Grasshopper2.UI.ColourPicker.Models;

///<summary>Colour model shown in a colour picker.</summary>
public interface IColourSpace {
  Nomen Nomen { get; }
  IIcon Icon { get; }
  string Format { get; }
  Grasshopper2.Types.Colour.Colour Colour { get; }
  Grasshopper2.Types.Colour.NamedPalette Filter { get; set; }
  void SetColour(Grasshopper2.Types.Colour.Colour colour);
  /// <summary>
  /// The returned object is the motion data handed back to RespondToMouseMove and RespondToMouseUp
  /// for the same drag.
  /// </summary>
  object RespondToMouseDown(PointF mouse, MouseButtons buttons);
  void RespondToMouseMove(object motionData, PointF mouse, MouseButtons buttons, Keys keys);
  void RespondToMouseUp(object motionData, PointF mouse, MouseButtons buttons, Keys keys);
  void GetChannels(out UiNumber channel1, out UiNumber channel2, out UiNumber channel3);
  void SetChannels(UiNumber channel1, UiNumber channel2, UiNumber channel3);
  void Draw(Grasshopper2.Eto.Drawing.Context context, RectangleF bounds, ColourModelVisuals visuals);
}
