using System;
using GrasshopperIO;
using Rhino.Geometry;


namespace Grasshopper2.Types.Shapes;

/// <summary>
/// An empty storage type, indicating no deformation with the semantical sense that there are no further API calls to make to deform an object.
/// </summary>
[IoId("00000000-3792-4e06-936b-b1dcafd13e0d")]
public sealed class IdentityDeform : Deform
{
  public IdentityDeform()
  { }

  public IdentityDeform(IReader reader)
  { }

  public override void Store(IWriter writer)
  {
    // Something is written so the stored record is not empty; the reader ignores it.
    writer.String("Tag", "Null");
  }





  public override string ToString()
  {
    return "Identity";
  }
  public override string ToStringDetails()
  {
    return null;
  }

  /// <summary>
  /// Always invalid, because this type marks a failed read rather than a requested deformation.
  /// </summary>
  public override bool IsValid(out string? reasonWhyNot)
  {
    reasonWhyNot = "The identity deformation is always the result of a failed deserialisation.";
    return false;
  }



  sealed class IdentityMorph : SpaceMorph
  {
    public override Point3d MorphPoint(Point3d point)
    {
      return point;
    }
  }
  public override SpaceMorph CreateMorph()
  {
    return new IdentityMorph();
  }
}
