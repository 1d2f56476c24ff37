// Stand-in for the host scripting core (Rhino.Runtime.Code): ImageSet<TLight, TDark>, a set of a light and a dark image of its own kinds.

namespace Rhino.Runtime.Code.Display;

public class ImageSet<TLight, TDark> : ImageSet where TLight : Image where TDark : Image
{
  protected ImageSet(TLight light, TDark dark)
  {
    Light = light;
    Dark = dark;
  }

  public new TLight Light { get; protected set; }
  public new TDark Dark { get; protected set; }

  protected override object GetImage(bool dark) => dark ? Dark : Light;

  public override bool HasImage => (Light?.HasImage ?? false) || (Dark?.HasImage ?? false);

  public override void Read(IReader reader)
  {
    if (reader.TryRead<TLight>("light", out var light)) Light = light;
    if (reader.TryRead<TDark>("dark", out var dark)) Dark = dark;
  }

  public override void Write(IWriter writer)
  {
    if (Light is not null) writer.Write("light", Light);
    if (Dark is not null) writer.Write("dark", Dark);
  }
}
