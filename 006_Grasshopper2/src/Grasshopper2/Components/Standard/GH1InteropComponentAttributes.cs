/*
 * Component attributes for GH1InteropComponent that paint a faint dotted motif over the capsule
 * slab before the standard icon is drawn.
 */
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Primitives;
using Grasshopper2.UI.Skinning;

namespace Grasshopper2.Components.Standard
{
  internal sealed class GH1InteropComponentAttributes : ComponentAttributes
  {
    public GH1InteropComponentAttributes(GH1InteropComponent component)
      : base(component)
    { }

    protected override void DrawIcon(Context context, Skin skin, Capsule capsule, Shade shade)
    {
      // Draw a faint dotted background to indicate this is a special component.
      var motif = new Motif(MotifFlavour.Dots, MotifStrength.Weak, skin.Shades[Owner].Edge.WithA(0.08f));
      // The motif uses the owner's edge shade at 8% opacity and is filled first, so the base icon
      // is painted over it.
      context.Graphics.FillMotif(capsule.Slab.FormPath, motif);

      base.DrawIcon(context, skin, capsule, shade);
    }
  }
}
