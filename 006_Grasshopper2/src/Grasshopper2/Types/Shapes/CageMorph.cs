using System;
using GrasshopperIO;
using Rhino.Geometry;
using Grasshopper2.Extensions;

namespace Grasshopper2.Types.Shapes
{
  /// <summary>
  /// Represents a method of deforming objects to a destination box.
  /// </summary>
  [IoId("00000000-b851-4ad3-bbb3-10ff36795cb7")]
  public sealed class CageMorph : SpaceMorph, IStorable
  {
    private readonly Transform _toSource;

    /// <summary>
    /// Initializes a new instance of the <see cref="CageMorph"/> class.
    /// </summary>
    /// <param name="source">The source box.</param>
    /// <param name="target">The target cage.</param>
    public CageMorph(Box source, Cage target)
      : base()
    {
      Source = source;
      Target = target;

      var source2 = Source;
      // The base plane is moved to the box corner at 0,0,0 so that corner maps to the world origin
      // and the box fills the unit cube.
      source2.RepositionBasePlane(Source.PointAt(0, 0, 0));

      if (Math.Abs(Source.X.Length) < 1.0e-12 ||
          Math.Abs(Source.Y.Length) < 1.0e-12 ||
          Math.Abs(Source.Z.Length) < 1.0e-12)
        throw new ArgumentException("Source box may not be degenerate.");

      var toBox = Transform.PlaneToPlane(source2.Plane, Plane.WorldXY);
      // Scaling after the plane change takes the source box to 0..1 in each axis, the range of the
      // cage parameters; a box 2 by 4 by 5 has its far corner mapped to 1,1,1.
      _toSource = Transform.Scale(
        Plane.WorldXY,
        1.0 / Source.X.Length,
        1.0 / Source.Y.Length,
        1.0 / Source.Z.Length) * toBox;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CageMorph"/> class.
    /// </summary>
    /// <param name="reader">The IO reader.</param>
    public CageMorph(IReader reader)
      : this(reader.Box("Source"), reader.Storable<Cage>("Target"))
    { }

    /// <inheritdoc />
    public void Store(IWriter writer)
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
    
    /// <inheritdoc />
    public override Point3d MorphPoint(Point3d point)
    {
      // Points outside the source box get parameters outside 0..1 and are extrapolated by the
      // cage.
      point.Transform(_toSource);
      return Target.PointAt(point.X, point.Y, point.Z);
    }
  }
}
