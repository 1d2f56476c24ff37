/*
 * Upgrades the object matching Grasshopper1Id by converting its System.Drawing swatch colour
 * through ToEto, casting it to Colour and storing it on a new ColourSwatchObject.
 */
using Grasshopper2.Doc;
using Grasshopper2.Extensions;

namespace Grasshopper2.Parameters.Special;

public sealed class ColourSwatchUpgrader : IUpgradeGh1Object
{
  Guid IUpgradeGh1Object.Grasshopper1Id => new("9C53BAC0-BA66-40bd-8154-CE9829B9DB1A");

  IDocumentObject IUpgradeGh1Object.Upgrade(Interop.IGH_DocumentObject wrapper)
  {
    System.Drawing.Color colour = wrapper.UnderlyingObject.SwatchColour;
    return new ColourSwatchObject()
    {
      Colour = (Types.Colour.Colour)colour.ToEto()
    };
  }
}
