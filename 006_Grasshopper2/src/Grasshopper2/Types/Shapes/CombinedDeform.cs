using System;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Shapes
{
  /// <summary>
  /// Represents a deform that consists of two deforms applied in sequence.
  /// </summary>
  [IoId("00000000-ba11-44a7-8e4b-9da0119bb28f")]
  public sealed class CombinedDeform : Deform
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="CombinedDeform"/> class.
    /// </summary>
    /// <param name="first">The first deform.</param>
    /// <param name="second">The second deform.</param>
    /// <exception cref="ArgumentNullException">first
    /// or
    /// second.</exception>
    public CombinedDeform(Deform first, Deform second)
      : base()
    {
      First = first ?? throw new ArgumentNullException(nameof(first));
      Second = second ?? throw new ArgumentNullException(nameof(second));
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CombinedDeform"/> class.
    /// </summary>
    /// <param name="reader">The IO reader.</param>
    public CombinedDeform(IReader reader)
    {
      // Missing or unreadable parts load as identity deforms, so the combination still reads back
      // and applies whichever part survives.
      First = reader.Storable<Deform>("First") ?? new IdentityDeform();
      Second = reader.Storable<Deform>("Second") ?? new IdentityDeform();
    }

    /// <inheritdoc />
    public override void Store(IWriter writer)
    {
      writer.Storable("First", First);
      writer.Storable("Second", Second);
    }

    /// <summary>
    /// Gets a nice summary of this type.
    /// </summary>
    public override string ToString() => $"{First} + {Second}";

    /// <summary>
    /// Gets statistical information about this type.
    /// </summary>
    public override string ToStringDetails() => $"{First} + {Second}";

    /// <summary>
    /// Determines whether this instance is valid.
    /// </summary>
    /// <param name="reasonWhyNot">The reason why not.</param>
    public override bool IsValid(out string reasonWhyNot)
    {
      // The combination is valid only when both First and Second are valid.
      if (!First.IsValid(out reasonWhyNot))
        return false;
      if (!Second.IsValid(out reasonWhyNot))
        return false;
      reasonWhyNot = null;
      return true;
    }

    /// <summary>
    /// Gets the first <see cref="Deform"/> to apply.
    /// </summary>
    /// <value>
    /// The <see cref="Deform"/>.
    /// </value>
    public Deform First { get; }

    /// <summary>
    /// Gets the second <see cref="Deform"/> to apply.
    /// </summary> 
    /// <value>
    /// The <see cref="Deform"/>.
    /// </value>
    public Deform Second { get; }

    /// <summary>
    /// Creates a morph.
    /// </summary>
    public override SpaceMorph CreateMorph() => new CombinedMorph(First.CreateMorph(), Second.CreateMorph());

    /// <summary>
    /// Represents a deform that morphs a point.
    /// </summary>
    private sealed class CombinedMorph : SpaceMorph
    {
      private readonly SpaceMorph _m1;
      private readonly SpaceMorph _m2;

      /// <summary>
      /// Initializes a new instance of the <see cref="CombinedMorph"/> class.
      /// </summary>
      public CombinedMorph(SpaceMorph m1, SpaceMorph m2)
        : base()
      {
        _m1 = m1;
        _m2 = m2;
      }

      /// <inheritdoc />
      public override Point3d MorphPoint(Point3d point)
      {
        // Settings are copied onto the inner morphs before each point so both follow whatever this
        // morph was given; this mutates shared inner morphs and is not isolated between threads.
        _m1.Tolerance = Tolerance;
        _m1.PreserveStructure = PreserveStructure;
        // Order matters: the second morph acts on the output of the first.
        point = _m1.MorphPoint(point);

        _m2.Tolerance = Tolerance;
        _m2.PreserveStructure = PreserveStructure;
        return _m2.MorphPoint(point);
      }
    }
  }
}
