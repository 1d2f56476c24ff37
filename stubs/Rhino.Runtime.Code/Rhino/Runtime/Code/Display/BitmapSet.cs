// Stand-in for the host scripting core (Rhino.Runtime.Code): an image set of a light and a dark bitmap.
using Rhino.Runtime.Code.Serialization;

namespace Rhino.Runtime.Code.Display;

public class BitmapSet : ImageSet
{
  protected BitmapSet() { }

  public BitmapSet(Bitmap light, Bitmap dark)
  {
    Light = light;
    Dark = dark;
  }

  public new Bitmap Light { get; private set; }
  public new Bitmap Dark { get; private set; }

  protected override object GetImage(bool dark) => dark ? Dark : Light;

  public override bool HasImage => Light is not null || Dark is not null;
}
