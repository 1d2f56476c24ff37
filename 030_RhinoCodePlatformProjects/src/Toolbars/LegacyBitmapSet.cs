/*
 * An image set whose light and dark variants are both LegacyBitmapGroup, exposed through
 * ILegacyBitmapSet.
 */
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Serialization;

namespace RhinoCodePlatform.Projects.Toolbars
{
  public class LegacyBitmapSet : ImageSet<LegacyBitmapGroup, LegacyBitmapGroup>, ILegacyBitmapSet
  {
    public static LegacyBitmapSet Empty { get; } = new LegacyBitmapSet();

    ILegacyBitmapGroup ILegacyBitmapSet.Light => Light;
    ILegacyBitmapGroup ILegacyBitmapSet.Dark => Dark;


    [DataConstructor]
    protected LegacyBitmapSet()
    : base(LegacyBitmapGroup.Empty, LegacyBitmapGroup.Empty)
    {
    }

    /// <summary>
    /// Forwards to the base image set's HasImage.
    /// </summary>
    bool ILegacyBitmapSet.HasImage { get => base.HasImage; }
  }
}
