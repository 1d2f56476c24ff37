using System;
using GrasshopperIO;
using Rhino.Geometry;
using Grasshopper2.Extensions;

namespace Grasshopper2.Types.Shapes
{
  /// <summary>
  /// Represents a method of deforming objects to a destination box.
  /// </summary>
  [IoId("00000000-0d69-499a-968b-49132310b198")]
  public sealed class CageDeform : Deform, IStorable
  {
    private readonly CageMorph _morph;

    /// <summary>
    /// Initializes a new instance of the <see cref="CageDeform"/> class.
    /// </summary>
    /// <param name="source">The source box.</param>
    /// <param name="target">The target cage.</param>
    public CageDeform(Box source, Cage target)
      : base()
    {
      Source = source;
      Target = target;

      // A failing morph leaves _morph null instead of throwing, so an invalid deform can still be
      // built, stored and reloaded; CreateMorph then returns null.
      try
      {
        _morph = new CageMorph(Source, Target);
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CageDeform"/> class.
    /// </summary>
    /// <param name="reader">The IO reader.</param>
    public CageDeform(IReader reader)
      : this(reader.Box("Source"), reader.Storable<Cage>("Target"))
    { } 

    /// <inheritdoc />
    public override void Store(IWriter writer)
    {
      writer.Box("Source", Source);
      writer.Storable("Target", Target);
    } 

    /// <summary>
    /// Gets the source.
    /// </summary>
    /// <value>
    /// The source.
    /// </value>
    public Box Source { get; }

    /// <summary>
    /// Gets the target.
    /// </summary>
    /// <value>
    /// The target.
    /// </value>
    public Cage Target { get; }

    /// <summary> 
    /// Determines whether this instance is valid.
    /// </summary>
    /// <param name="reasonWhyNot">The reason why not.</param>
    public override bool IsValid(out string reasonWhyNot)
    {
      // Mirrors the check in the CageMorph constructor, so an invalid result here goes with a null
      // morph.
      if (Math.Abs(Source.X.Length) < 1.0e-12)
      {
        reasonWhyNot = "Source box is degenerate in X.";
        return false;
      }

      if (Math.Abs(Source.Y.Length) < 1.0e-12)
      {
        reasonWhyNot = "Source box is degenerate in Y.";
        return false;
      }

      if (Math.Abs(Source.Z.Length) < 1.0e-12)
      {
        reasonWhyNot = "Source box is degenerate in Z.";
        return false;
      }

      reasonWhyNot = null;
      return true;
    }

    /// <summary>
    /// Gets a nice summary of this type.
    /// </summary>
    public override string ToString() => _morph is null ? "Invalid Cage Deform" : "Cage Deform";

    /// <summary>
    /// Gets statistical information about this type.
    /// </summary>
    public override string ToStringDetails() => _morph is null ? "Invalid cage deformation" : "Cage deformation";

    /// <summary>
    /// Creates a morph.
    /// </summary>
    public override SpaceMorph CreateMorph() => _morph;
  }
}
