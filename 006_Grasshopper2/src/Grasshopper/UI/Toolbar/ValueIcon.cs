/*
 * An icon that draws a number as italic centred text. The number is stored in an unbounded "Value"
 * icon state and formatted with Format when drawn.
 */
using Eto.Drawing;
using Grasshopper.Extensions;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Icon.Vector;

#pragma warning disable CS1591

namespace Grasshopper.UI.Toolbar
{
  public sealed class ValueIcon : AbstractIcon
  {
    public ValueIcon(string format, double value, Kel colour) : base(IconType.Code)
    {
      Colour = colour ?? Kel.Make(SpecialColour.ForegroundFirm);
      Format = format ?? "{0:0.0}";
      // The state is unbounded, so infinities and NaN can be stored.
      AddState(new IconState("Value", double.NegativeInfinity, double.PositiveInfinity, value));
    }

    public Kel Colour { get; }
    public string Format { get; }

    protected override void DrawInternal(IconContext context)
    {
      var value = FindState("Value").Value;
      var text = string.Format(Format, value);
      // Infinities and NaN are passed to the format as strings. A numeric format such as the
      // default "{0:0.0}" does not apply to a string argument, so the symbol itself is shown.
      if (double.IsPositiveInfinity(value))
        text = string.Format(Format, "∞");
      else if (double.IsNegativeInfinity(value))
        text = string.Format(Format, "-∞");
      else if (double.IsNaN(value))
        text = string.Format(Format, "–");
      // A format that produces an empty string draws nothing.
      if (text.Length == 0) return;
      using (var brush = new SolidBrush(Colour.Resolve(context)))
      {
        var font = StandardFonts.Sans(FontSize.Normal, FontStyle.Italic);
        // Clipped to the icon frame so long text cannot spill out; the text is moved 1 px down,
        // and the clip is reset afterwards.
        context.Context.Graphics.SetClip(context.Frame);
        context.Context.Graphics.DrawCenteredText(context.Frame.Center.Move(0, 1), font, brush, text);
        context.Context.Graphics.ResetClip();
      }
    }
  }
}
