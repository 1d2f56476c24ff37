/*
 * Builds a straight-edged cage from eight corner points. Process reads points A to H in input
 * order and hands them to a Cage sized two by two by two, grouped as four pairs. Each pair joins
 * one of A to D with the point four inputs later. The result goes to the only output. Coincident
 * or self-crossing corners are passed on exactly as given.
 */
using Grasshopper2.Components;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;

using GrasshopperIO;

using Rhino.Geometry;

namespace TransformComponents.Utility
{
  /// <summary>
  /// Create a twisted box cage from eight corner points.
  /// </summary>
  [IoId("00000000-3db5-4982-8c67-c738ffd8cbe0")]
  [Grasshopper2.Author("ObleDor")]
  public sealed class CageFromCorners : Component
  {
    /// <summary>
    /// Initialise a new instance of the <see cref="CageFromCorners"/> component.
    /// </summary>
    public CageFromCorners()
      : base(new Nomen("Cage From Corners", "Create a twisted box cage with straight edges out of eight corner points.", "Transform", "Exotic", 20, Rank.Vital))
    {
    }
    /// <summary>
    /// Initialise a new instance of the <see cref="CageFromCorners"/> component.
    /// </summary>
    /// <param name="reader">Data source.</param>
    public CageFromCorners(IReader reader)
      : base(reader)
    {
    }

    /// <inheritdoc/>
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddPoint("Corner A", "A", "First corner of cage.");
      inputs.AddPoint("Corner B", "B", "Second corner of cage.");
      inputs.AddPoint("Corner C", "C", "Third corner of cage.");
      inputs.AddPoint("Corner D", "D", "Fourth corner of cage.");
      inputs.AddPoint("Corner E", "E", "Fifth corner of cage.");
      inputs.AddPoint("Corner F", "F", "Sixth corner of cage.");
      inputs.AddPoint("Corner G", "G", "Seventh corner of cage.");
      inputs.AddPoint("Corner H", "H", "Eighth corner of cage.");
    }
    /// <inheritdoc/>
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddCage("Cage", "Cg", "Twisted box cage with straight edges.");
    }

    /// <inheritdoc/>
    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Point3d A);
      access.GetItem(1, out Point3d B);
      access.GetItem(2, out Point3d C);
      access.GetItem(3, out Point3d D);
      access.GetItem(4, out Point3d E);
      access.GetItem(5, out Point3d F);
      access.GetItem(6, out Point3d G);
      access.GetItem(7, out Point3d H);

      // The three counts of 2 multiply to the eight points in the array. The pairs list D before
      // C, so corners are not passed in input order, and reordering these pairs changes the cage
      // built from the same inputs.
      Cage cage = new Cage(2, 2, 2,
      [
        [A, E],
        [B, F],
        [D, H],
        [C, G]
      ]);

      access.SetItem(0, cage);
    }
  }
}
