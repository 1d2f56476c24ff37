/*
 * Chains two deformations into one, so their order matters. The combined morph sends each point
 * through the first deform's morph and then through the second's. Both parts are stored and read
 * as named storables. A part missing on read becomes an identity deform, while the constructor
 * rejects null.
 */
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper.Types.Shapes
{
  /// <summary>
  /// Deforms two objects in unison.
  /// </summary>
  [IoId("00000000-ba11-44a7-8e4b-9da0119bb28f")]
  public sealed class CombinedDeform : Deform
  {
    public CombinedDeform(Deform first, Deform second)
    {
      First = first ?? throw new System.ArgumentNullException("first");
      Second = second ?? throw new System.ArgumentNullException("second");
    }

    public CombinedDeform(IReader reader)
    {
      First = reader.Storable<Deform>("First") ?? new IdentityDeform();
      Second = reader.Storable<Deform>("Second") ?? new IdentityDeform();
    }

    public override void Store(IWriter writer)
    {
      writer.Storable("First", First);
      writer.Storable("Second", Second);
    }

    public override string ToString()
    {
      return First.ToString() + " + " + Second.ToString();
    }

    public override string ToStringDetails()
    {
      return string.Format("{0} + {1}", First, Second);
    }

    /// <summary>
    /// The combination is valid only when both First and Second are valid.
    /// </summary>
    public override bool IsValid(out string reasonWhyNot)
    {
      // Each check writes reasonWhyNot, so the reason returned comes from the first part that
      // fails.
      if (!First.IsValid(out reasonWhyNot))
        return false;
      if (!Second.IsValid(out reasonWhyNot))
        return false;
      reasonWhyNot = null;
      return true;
    }

    public Deform First { get; }
    public Deform Second { get; }

    public override SpaceMorph CreateMorph()
    {
      return new CombinedMorph(First.CreateMorph(), Second.CreateMorph());
    }

    sealed class CombinedMorph : SpaceMorph
    {
      readonly SpaceMorph _m1;
      readonly SpaceMorph _m2;

      public CombinedMorph(SpaceMorph m1, SpaceMorph m2)
      {
        _m1 = m1;
        _m2 = m2;
      }

      public override Point3d MorphPoint(Point3d point)
      {
        // The outer morph's Tolerance and PreserveStructure are copied onto each inner morph just
        // before it runs. This way, settings applied to the combined morph after construction
        // still reach both parts.
        _m1.Tolerance = base.Tolerance;
        _m1.PreserveStructure = base.PreserveStructure;
        point = _m1.MorphPoint(point);

        _m2.Tolerance = base.Tolerance;
        _m2.PreserveStructure = base.PreserveStructure;
        return _m2.MorphPoint(point);
      }
    }
  }
}
