/*
 * Draws the normal component icon, then lays a faint dotted motif over the capsule slab. The motif
 * is tinted with the owner's edge shade at 0.08 alpha, which marks wrapped Grasshopper 1.0
 * components apart from native ones.
 */
using Grasshopper.Doc.Attributes;
using Grasshopper.Extensions;
using Grasshopper.Interop;
using Grasshopper.UI.Widget;

using System.Drawing;

using Grasshopper.UI.Icon;
using Eto.Drawing;
using Grasshopper.UI.Primitives;
using Grasshopper.UI.Skinning;
using Color = Eto.Drawing.Color;

namespace Grasshopper.Components.Standard
{
  internal sealed class GH1InteropComponentAttributes : ComponentAttributes
  {
    public GH1InteropComponentAttributes(GH1InteropComponent component) : base(component) { }

    protected override void DrawIcon(Context context, Skin skin, Capsule capsule, Shade shade)
    {
      base.DrawIcon(context, skin, capsule, shade);
      var mfTint = skin.Shades[Owner].Edge.WithA(0.08f);
      var mfIcon = new Motif(MotifFlavour.Dots, MotifStrength.Weak, mfTint);
      context.Graphics.FillMotif(capsule.Slab.FormPath, mfIcon);
    }
  }
}
