/*
 * Splits a plane into its origin point and its three axis vectors, one per output. Process reads
 * the plane and sets the four outputs in order, straight from the plane's stored values. With the
 * default world XY plane, the outputs are the world origin and the unit X, Y and Z vectors.
 */
using Grasshopper2.Components;
using Grasshopper2.Parameters.Standard;
using Rhino.Geometry;

namespace VectorComponents.Planes;

/// <summary>
/// Dissect a plane into its component parts.
/// </summary>
[IoId("00000000-2198-4957-8e6a-3055d45f98e1")]
[Author("JaneD")]
public sealed class DissectPlane : Component
{
  /// <summary>
  /// Dissect a plane into its component parts.
  /// </summary>
  public DissectPlane() : base(
    new Nomen("Dissect Plane", "Dissect a plane into its component parts.", "Vector", "Plane", 1, Rank.Normal))
  {
  }

  /// <inheritdoc />
  public DissectPlane(GrasshopperIO.IReader reader) : base(reader)
  {
  }

  /// <inheritdoc />
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddPlane("Plane", "Pl", "Plane to dissect.")
      .Set(Plane.WorldXY);
  }

  /// <inheritdoc />
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddPoint("Origin", "O", "Plane origin point.");
    outputs.AddVector("X-Axis", "X", "Plane x-axis vector.");
    outputs.AddVector("Y-Axis", "Y", "Plane y-axis vector.");
    outputs.AddVector("Z-Axis", "Z", "Plane z-axis vector.");
  }

  /// <inheritdoc />
  protected override void Process(IDataAccess access)
  {
    // Read inputs.
    access.GetItem(0, out Plane plane);

    // Set outputs.
    access.SetItem(0, plane.Origin);
    // The axes are output as the plane stores them, with no normalising or recomputing here.
    access.SetItem(1, plane.XAxis);
    access.SetItem(2, plane.YAxis);
    access.SetItem(3, plane.ZAxis);
  }
}
