/*
 * Runs a nonlinear Deform inside a frame set by a linear Transform: each morphed point is carried
 * back by the inverse, morphed, then carried forward by Linear. Wrapping an existing
 * TransformedDeform multiplies the two linear parts and keeps its inner deform, so chains stay one
 * level deep. The inverse is computed in both constructors and handed to every morph made by
 * CreateMorph.
 */
using System;
using Grasshopper2.Extensions;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Shapes
{
  [IoId("00000000-88f7-4559-badc-525231921ca7")]
  public sealed class TransformedDeform : Deform
  {
    public TransformedDeform(Transform linear, Deform nonlinear)
    {
      if (nonlinear is null)
        throw new ArgumentNullException(nameof(nonlinear));

      // Transform.Multiply(linear, inner) applies the inner transform first, so the merged wrapper
      // gives the same points as the two nested ones.
      if (nonlinear is TransformedDeform deform)
      {
        Linear   = Transform.Multiply(linear, deform.Linear);
        NonLinear = deform.NonLinear;
      }
      else
      {
        Linear   = linear;
        NonLinear = nonlinear;
      }

      // The inverse undoes the combined Linear. Unset marks a non-invertible transform and makes
      // IsValid fail.
      if (Linear.TryGetInverse(out var inverse))
        Inverse = inverse;
      else
        Inverse = Transform.Unset;
    }
    public TransformedDeform(IReader reader)
    {
      Linear    = reader.Transform("Linear");
      // A missing NonLinear entry is replaced by an IdentityDeform rather than left null.
      NonLinear = (reader.Storable<Deform>("NonLinear") ?? new IdentityDeform());

      if (Linear.TryGetInverse(out var inverse))
        Inverse = inverse;
      else
        Inverse = Transform.Unset;
    }

    public override void      Store(IWriter writer)
    {
      writer.Transform("Linear", Linear);
      writer.Storable("NonLinear", NonLinear);
    }
    public override string ToString()
    {
      return $"Transformed {NonLinear.ToString()}";
    }
    public override string ToStringDetails()
    {
      return NonLinear.ToStringDetails();
    }
    public override bool   IsValid(out string reasonWhyNot)
    {
      if (Inverse.IsValid is false)
      {
        reasonWhyNot = "Linear transform is not reversible.";
        return false;
      }

      return NonLinear.IsValid(out reasonWhyNot);
    }

    public Transform Linear    { get; }
    public Deform    NonLinear { get; }
    public Transform Inverse   { get; }

    public override SpaceMorph CreateMorph()
    {
      return new TransformedMorph(Linear, Inverse, NonLinear.CreateMorph());
    }
    private sealed class TransformedMorph : SpaceMorph
    {
      private readonly Transform _linear;
      private readonly Transform _inverse;
      private readonly SpaceMorph _morph;

      public TransformedMorph(Transform linear, Transform inverse, SpaceMorph morph)
      {
        _linear  = linear;
        _inverse = inverse;
        _morph = morph;
      }

      public override Point3d MorphPoint(Point3d point)
      {
        // The wrapper's Tolerance and PreserveStructure are pushed onto the inner morph on every
        // call, so settings changed after creation still reach it.
        _morph.Tolerance         = Tolerance;
        _morph.PreserveStructure = PreserveStructure;

        // Point3d is a struct, so Transform edits only this local copy.
        point.Transform(_inverse);
        point = _morph.MorphPoint(point);
        point.Transform(_linear);
        return point;
      }
    }
  }
}
