/*
 * Draws a resizable image-sampler object on the canvas as a hatched panel inset from its capsule,
 * with the owner's preview bitmap drawn over it, dots for the sample points stored in the current
 * solution, and an outline. The inlet and outlet sit midway up the left and right edges.
 */
using System.Collections.Concurrent;
using Eto.Drawing;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Primitives;
using Grasshopper2.UI.Skinning;

namespace Grasshopper2.Parameters.Special;

public sealed class ImageSamplerAttributes : ResizableAttributes<ImageSamplerObject>, IParameterAttributes
{
  public ImageSamplerAttributes(ImageSamplerObject owner)
      : base(owner, new SizeF(50, 50), new SizeF(1000, 1000)) { }

  public bool HasInlet => true;
  public bool HasOutlet => true;

  public PointF Inlet => Bounds.MiddleLeft;
  public PointF Outlet => Bounds.MiddleRight;

  IParameter IParameterAttributes.Owner => Owner;

  protected override void Draw(Context context, Skin skin, Capsule capsule)
  {
    capsule.AddInputPlug(Inlet.Y, GripKind.Normal);
    capsule.AddOutputPlug(Outlet.Y, GripKind.Normal);

    base.Draw(context, skin, capsule);

    var shade = skin.Shades[Owner];
    var slab = capsule.Slab.Apex.AdjustSides(-5.0f);

    var g = context.Graphics;
    g.FillMotif(slab, MotifFlavour.Lines, MotifStrength.Medium, shade.Edge);

    var bitmap = Owner.Preview;
    if (bitmap is not null)
    {
      g.DrawImage(bitmap, slab);
    }

    if (Owner.Display == Doc.ObjectDisplay.Visible)
    {
      var solution = Owner.State.Data;
      if (solution is not null)
      {
        // Clipping keeps dots near the edge inside the panel, and ResetClip undoes it before the
        // outline is drawn.
        g.SetClip(slab);
        solution.CustomData.Get<ConcurrentBag<(PointF, Color)>>("Samples", out var data);
        if (data is not null)
        {
          // Dots shrink as the sample count grows: 500 samples give 2 - 1 = 1.0, and 750 or more
          // hit the 0.5 floor.
          var radius = (2.0f - 0.002f * data.Count).Clip(0.5f, 2.0f);
          foreach (var sample in data)
          {
            var center = sample.Item1;
            var colour = sample.Item2;
            // Each dot uses a contrast of its sample colour, placed by mapping the sample point
            // through the slab.
            g.FillCircle(colour.Contrast(0.5f), new CircleF(slab.PointAt(center.X, center.Y), radius));
          }
        }
        g.ResetClip();
      }
    }

    g.DrawRectangle(shade.Edge, slab);
  }
}
