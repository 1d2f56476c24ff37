/*
 * Pairs a source surface and a target surface for a sporph deformation, persists them and turns
 * them into a Rhino SporphSpaceMorph. Both surfaces are required. The public constructor throws on
 * null, and the reader constructor throws when either stored object is missing or is not a
 * surface.
 */
using System;
using Grasshopper2.Extensions;
using GrasshopperIO;
using Rhino.Geometry;
using Rhino.Geometry.Morphs;

namespace Grasshopper2.Types.Shapes
{
  [IoId("00000000-4ad8-4ce4-85ac-094774967999")]
  public sealed class SporphDeform : Deform
  {
    public SporphDeform(Surface source, Surface target)
    {
      Source = source ?? throw new ArgumentNullException(nameof(source));
      Target = target ?? throw new ArgumentNullException(nameof(target));
    }

    public SporphDeform(IReader reader)
    {
      Source = reader.CommonObject("Source") as Surface;
      Target = reader.CommonObject("Target") as Surface;

      if (Source == null)
        throw new GrasshopperIO.StorableException("Could not deserialise Rhino surface.");
      if (Target == null)
        throw new GrasshopperIO.StorableException("Could not deserialise Rhino surface.");
    }

    public override void Store(IWriter writer)
    {
      writer.CommonObject("Source", Source);
      writer.CommonObject("Target", Target);
    }

    public override string ToString()
    {
      return "Sporph";
    }

    public override string ToStringDetails()
    {
      return null;
    }

    public override bool IsValid(out string reasonWhyNot)
    {
      if (!Source.IsValid)
      {
        reasonWhyNot = "Source is invalid.";
        return false;
      }
      if (!Target.IsValid)
      {
        reasonWhyNot = "Target is invalid.";
        return false;
      }

      reasonWhyNot = null;
      return true;
    }

    public Surface Source { get; }
    public Surface Target { get; }

    public override SpaceMorph CreateMorph()
    {
      // The midpoint of each surface's u and v domains is passed as the reference point on that
      // surface. For a domain of 0 to 4 by 0 to 2, that point is (2, 1).
      var sc = new Point2d(Source.Domain(0).Mid, Source.Domain(1).Mid);
      var tc = new Point2d(Target.Domain(0).Mid, Target.Domain(1).Mid);
      return new SporphSpaceMorph(Source, Target, sc, tc);
    }
  }
}
