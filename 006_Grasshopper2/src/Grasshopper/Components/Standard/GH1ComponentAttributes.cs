/*
 * Draws GH1Component icons the standard way, then lays a weak dotted motif over the slab. The
 * motif is filled after base.DrawIcon so that it sits on top of whatever the base class drew.
 */
using System.Drawing;
using Eto.Drawing;
using GrasshopperIO;
using GrasshopperIO.Identity;
using GrasshopperIO.Instances.Serialized;
using Grasshopper;
using Grasshopper.Components;
using Grasshopper.Data;
using Grasshopper.Diagnostics;
using Grasshopper.Doc;
using Grasshopper.Doc.Attributes;
using Grasshopper.Extensions;
using Grasshopper.Guests;
using Grasshopper.Io;
using Grasshopper.UI;
using Grasshopper.UI.Primitives;
using Grasshopper.UI.Skinning;
using Rhino.Geometry;

namespace Grasshopper.Components.Standard {
  internal sealed class GH1ComponentAttributes : ComponentAttributes {

    public GH1ComponentAttributes(GH1Component component) : base(component) { }

    protected override void DrawIcon(Context context,Skin skin,Capsule capsule,Shade shade) {
      base.DrawIcon(context,skin,capsule,shade);
      // The motif colour is the owner's edge shade at 0.07 alpha, so the dots stay faint on any
      // skin.
      var motif = new Motif(MotifFlavour.Dots,MotifStrength.Weak,skin.Shades[(IDocumentObject)Owner].Edge.WithA(0.07f));
      context.Graphics.FillMotif(capsule.Slab.FormPath,motif);
    }
  }

}
