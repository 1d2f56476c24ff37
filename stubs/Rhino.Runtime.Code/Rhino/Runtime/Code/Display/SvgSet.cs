// Stand-in for the host scripting core (Rhino.Runtime.Code): a pair of svg images, for the light and the dark look.

namespace Rhino.Runtime.Code.Display;

public class SvgSet : ImageSet
{
  public static SvgSet Empty { get; } = new SvgSet(Svg.Empty, Svg.Empty);

  public SvgSet(Svg light, Svg dark)
  {
    Light = light ?? Svg.Empty;
    Dark = dark ?? Svg.Empty;
  }

  public new Svg Light { get; private set; }
  public new Svg Dark { get; private set; }

  protected override object GetImage(bool dark) => dark ? Dark : Light;

  public override bool HasImage => Light != Svg.Empty || Dark != Svg.Empty;

  /// <summary>A set with <paramref name="svg"/> for <paramref name="appearance"/> and this set's other image.</summary>
  public SvgSet With(Appearance appearance, Svg svg) => appearance == Appearance.Dark ? new SvgSet(Light, svg) : new SvgSet(svg, Dark);

  public override void Read(IReader reader)
  {
    if (reader.TryReadString("light", out var light)) Light = new Svg(light);
    if (reader.TryReadString("dark", out var dark)) Dark = new Svg(dark);
  }

  public override void Write(IWriter writer)
  {
    writer.WriteString("light", Light.SvgData);
    writer.WriteString("dark", Dark.SvgData);
  }
}
