/*
 * Tests every pair of shapes in one input list for collision and reports, for each shape, whether
 * it hit anything and which list indices it hit. The distance tolerance comes from the optional
 * second input, else from the solution tolerance. It is then clamped non-negative before the
 * pairwise loop. Lists of zero or one shape return early.
 */
using System;
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace IntersectComponents.Physical;

/// <summary>
/// Collision test between all shapes in a single list.
/// NOTES: An empty input list yields no outputs.
/// </summary>
[IoId("00000000-df9e-4d89-823b-66cd2c1c06fc")]
[Author("ObleDor")]
public sealed class CollideList : Component, IPinCushion
{
  public CollideList()
    : base(
      new Nomen(
        "Collide List",
        "Find collisions between all the shapes in a list.",
        "Intersect",
        "Intersection"))
  {
  }

  /// <summary>Constructor for IO.</summary>
  public CollideList(IReader reader) : base(reader)
  {
  }

  protected override void AddInputs(InputAdder inputs)
  {
    // These three shapes are only the preset values of the Colliders input.
    var sphere = new Sphere(Point3d.Origin, 3.0);
    var obstacle = new Circle(new Point3d(4, 4, 1), 4);
    var point = new Point3d(-4, 0, 0);

    ((Parameter)inputs.AddGeneric("Colliders", "Co", "Shapes to collide.", Access.Twig, Requirement.MustExist)).
      Set(new object[] { point, obstacle, sphere });

    inputs.AddNumber("Tolerance", "Tl",
      "Optional distance tolerance for collision detection. If omitted, the Absolute Tolerance Pin is used as a fallback.",
      Access.Item, Requirement.MayBeMissing);
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddBoolean("Collision", "Cl",
      "True if the collider is within the tolerance distance of any of the other shapes.", Access.Twig);

    outputs.AddText("Indices", "Ix",
      "Indices of all colliding obstacles per shape.", Access.Twig);
  }

  IEnumerable<Guid> IPinCushion.SupportedPins
  {
    get
    {
      yield return AbsoluteTolerancePin.Id;
    }
  }

  protected override void Process(IDataAccess access)
  {
    CollideWithShapes.Shape[] p = CollideWithShapes.ToShapeArray(access, 0);

    // Special case: If the list is empty, there are no answers.
    if (p.IsNullOrEmpty())
      return;

    // A lone shape has nothing to collide with, so it gets false and a null index entry.
    if (p.Length == 1)
    {
      access.SetTwig(0, Garden.TwigFromOneValue(false));
      access.SetTwig(1, Garden.TwigFromOneValue<string>(item: null));
      return;
    }

    if (!access.GetItem(1, out double tolerance))
    {
      access.GetTolerance(out tolerance);
    }

    access.RectifyNonNegative(ref tolerance, "tolerance");

    // This separate solution tolerance is passed along with the user tolerance to each shape test.
    access.GetTolerance(out double generalTol);

    var collisions = new bool[p.Length];
    var indices = new string[p.Length];

    // Builds a comma-separated index string; shapes with no hits keep null.
    void SetIndex(int shapeIndex, int obstacleIndex)
    {
      if (indices[shapeIndex] == null)
        indices[shapeIndex] = obstacleIndex.ToString();
      else
        indices[shapeIndex] += "," + obstacleIndex;
    }

    // Each unordered pair is tested once (j > i) and recorded on both shapes. This keeps every
    // index string ascending: with three shapes all touching, shape 1 gets "0" from pair (0,1),
    // then ",2" from pair (1,2).
    for (int i = 0; i < p.Length - 1; i++)
    {
      for (int j = i + 1; j < p.Length; j++)
      {
        // Checked per pair, so long lists can be cancelled mid-loop.
        access.Solution.Token.ThrowIfCancellationRequested();
        if (CollideWithShapes.CollideShapes(p[i], p[j], tolerance, generalTol))
        {
          collisions[i] = true;
          collisions[j] = true;
          SetIndex(i, j);
          SetIndex(j, i);
        }
      }
    }

    // Both outputs are parallel to the input list, one entry per shape.
    access.SetTwig(0, Garden.TwigFromList(collisions, null, null));
    access.SetTwig(1, Garden.TwigFromList(indices, null, null));
  }
}
