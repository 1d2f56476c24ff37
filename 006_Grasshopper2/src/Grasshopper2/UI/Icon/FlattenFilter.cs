/*
 * Replaces each icon colour with a grey of its own luminance. The filter has no settings, so
 * storing and reading do nothing.
 */
using Eto.Drawing;
using Grasshopper2.Extensions;
using GrasshopperIO;

namespace Grasshopper2.UI.Icon
{
  [IoId("00000000-5884-4756-9e82-e3c09730df34")]
  internal sealed class FlattenFilter : IIconFilter
  {
    public Nomen Nomen { get; } = new Nomen("Flatten Filter", "Completely flatten icon colours.");

    public FlattenFilter()
    {
    }

    #region I/O

    public void Store(IWriter writer)
    {
    }

    public FlattenFilter(IReader reader)
    {
    }

    #endregion

    public Color Process(Color colour)
    {
      float lum = colour.GetLuminance();
      // All three channels take the luminance, so hue and saturation are lost while alpha passes
      // through.
      return new Color(lum, lum, lum, colour.A);
    }
  }
}
