using Eto.Drawing;

using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Icon.Vector;

namespace Grasshopper2.UI.Toolbar;

/// <summary>
/// Icon that presents a number.
/// </summary>
public sealed class ValueIcon : AbstractIcon {
  /// <summary>
  /// Represents an icon that displays a floating-point value.
  /// </summary>
  /// <param name="format">
  /// Format string for the value. Defaults to "{0:0.0}" if null.
  /// </param>
  /// <param name="value">
  /// Number to display. Positive and negative infinity and other <see cref="double"/> values
  /// that have a non-numeric string representation will be rendered as special glyphs.
  /// </param>
  /// <param name="colour">
  /// Colour of value. Defaults to an appropriate foreground tone if null.
  /// </param>
  public ValueIcon(string format, double value, Kel colour)
  : base(IconType.Code) {
    // The null fallbacks here are why Colour and Format are never null after construction.
    Colour = colour ?? Kel.Make(SpecialColour.ForegroundFirm);
    Format = format ?? "{0:0.0}";
    // The state range spans both infinities, so any double, including the infinities and NaN, can
    // be stored and shown.
    AddState(new IconState("Value", double.NegativeInfinity, double.PositiveInfinity, value));
  }

  /// <summary>
  /// Gets the colour of the displayed value.
  /// </summary>
  public Kel Colour { get; }

  /// <summary>
  /// Gets the format string for the value. Always not null.
  /// </summary>
  public string Format { get; }

  /// <inheritdoc/>
  protected override void DrawInternal(IconContext context) {
    double value = FindState("Value").Value;
    // Formatting the number comes first; the infinity and NaN branches then overwrite it, passing
    // a string through the same format so any surrounding text in Format is kept.
    var str = string.Format(Format, value);
    if (double.IsPositiveInfinity(value)) {
      str = string.Format(Format, "∞");
    } else if (double.IsNegativeInfinity(value)) {
      str = string.Format(Format, "-∞");
    } else if (double.IsNaN(value)) {
      str = string.Format(Format, "–");
    }

    // A format that yields no text, such as an empty Format, skips drawing and leaves the clip
    // untouched.
    if (str.Length == 0) {
      return;
    }

    using SolidBrush text = new(Colour.Resolve(context));
    Font font = StandardFonts.Sans(FontSize.Normal, FontStyle.Italic);
    // The clip keeps long text inside the icon frame; it is reset after drawing so later painting
    // is not clipped.
    context.Context.Graphics.SetClip(context.Frame);
    context.Context.Graphics.DrawCenteredText(context.Frame.Center.Move(0, 1), font, text, str);
    context.Context.Graphics.ResetClip();
  }
}
