/*
 * Bundles every styling choice for a numberline into one immutable object: tick spacing, font
 * family, tick shape, label placement, and separate tick and label styles for short and long
 * marks. Each With method builds a new instance that copies all the other settings, so callers can
 * chain them to adjust one setting after another. All values pass through the one constructor, so
 * its checks apply to every copy.
 */
using System;
using System.Linq;
using Eto.Drawing;
using Grasshopper2.Extensions;
using Eto.Forms;

namespace Grasshopper2.UI.Numberline
{
public class Properties
{
  /// <summary>
  /// The font must not be null, or an ArgumentNullException is thrown. Spacing below 1 is raised to
  /// 1, so WithSpacing(0) or WithSpacing(-5) both store 1.
  /// </summary>
  public Properties(float spacing, FontFamily font, TickShape tickShape, LabelPlace labelPlace, TickProperties shortTicks, TickProperties longTicks, LabelProperties shortLabels, LabelProperties longLabels)
  {
    this.TickStyle = tickShape;
    this.LabelStyle = labelPlace;
    this.LongTicks = longTicks;
    this.ShortTicks = shortTicks;
    this.LongLabels = longLabels;
    this.ShortLabels = shortLabels;
    this.Font = font ?? throw new ArgumentNullException(nameof(font));
    this.Spacing = Math.Max(1f, spacing);
  }

  /// <summary>
  /// Uses spacing 20, with ticks and labels placed below the line and the system label font's
  /// family. A fresh instance is built, and the system font queried, on each read.
  /// </summary>
  public static Properties Default => new Properties(20, SystemFonts.Label().Family, TickShape.Below, LabelPlace.Below, TickProperties.DefaultShort, TickProperties.DefaultLong, LabelProperties.DefaultShort, LabelProperties.DefaultLong);

  public TickShape TickStyle { get; }
  public LabelPlace LabelStyle { get; }
  public TickProperties ShortTicks { get; }
  public TickProperties LongTicks { get; }
  public LabelProperties ShortLabels { get; }
  public LabelProperties LongLabels { get; }
  public FontFamily Font { get; }
  public float Spacing { get; }

  public Properties WithTickShape(TickShape style)
  {
    return new Properties(this.Spacing, this.Font, style, this.LabelStyle, this.ShortTicks, this.LongTicks, this.ShortLabels, this.LongLabels);
  }
  public Properties WithLabelPlace(LabelPlace style)
  {
    return new Properties(this.Spacing, this.Font, this.TickStyle, style, this.ShortTicks, this.LongTicks, this.ShortLabels, this.LongLabels);
  }
  /// <summary>
  /// Goes through the constructor, so a null family throws here rather than when drawing.
  /// </summary>
  public Properties WithFontFamily(FontFamily family)
  {
    return new Properties(this.Spacing, family, this.TickStyle, this.LabelStyle, this.ShortTicks, this.LongTicks, this.ShortLabels, this.LongLabels);
  }
  public Properties WithSpacing(float spacing)
  {
    return new Properties(spacing, this.Font, this.TickStyle, this.LabelStyle, this.ShortTicks, this.LongTicks, this.ShortLabels, this.LongLabels);
  }
  public Properties WithTickProperties(TickProperties @short, TickProperties @long) => new Properties(this.Spacing, this.Font, this.TickStyle, this.LabelStyle, @short, @long, this.ShortLabels, this.LongLabels);
  public Properties WithLabelProperties(LabelProperties @short, LabelProperties @long) => new Properties(this.Spacing, this.Font, this.TickStyle, this.LabelStyle, this.ShortTicks, this.LongTicks, @short, @long);
  /// <summary>
  /// Recolours both tick styles and both label styles to one colour. Their lengths, thicknesses and
  /// sizes stay as they were.
  /// </summary>
  public Properties WithColours(Color allColours) => new Properties(this.Spacing, this.Font, this.TickStyle, this.LabelStyle, this.ShortTicks.WithColour(allColours), this.LongTicks.WithColour(allColours), this.ShortLabels.WithColour(allColours), this.LongLabels.WithColour(allColours));
}
}
