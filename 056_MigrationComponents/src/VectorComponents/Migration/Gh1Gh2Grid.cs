/*
 * Migrates Grasshopper 1 grid components to Grasshopper 2 grids built with row structure, and
 * defines two aide components used by those migrations. A table maps each Grasshopper 1 id to one
 * of three migrators. Rectangular grids just remap inputs and swap the two outputs. Cell grids
 * turn unwired counts into persistent index ranges and wired counts into minus-one integer steps,
 * and take points from cell centres. Radial grids swap plane axes and send wired outputs through
 * the aides. Whenever extra objects are needed, they are grouped in a multi-object wrapper whose
 * connections name objects as "name[index]".
 */
using System;
using System.Collections.Generic;
using CurveComponents.Polygons;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using MigrationComponents.Core;
using Rhino.Geometry;
using VectorComponents.Distribution;
using VectorComponents.Planes;

namespace VectorComponents.Migration
{
  /// <summary>
  /// Shared helpers for migrating Grasshopper 1 grid components.
  /// </summary>
  internal static class Gh1Grid
  {
    /// <summary>
    /// Creates an integer parameter that takes over a count input and subtracts one from it.
    /// </summary>
    internal static IntegerParameter CreateCountStep(IGH_Param countInput)
    {
      var step = new IntegerParameter();
      countInput.Transfer(step);
      // Turns a count into the last index of a range from 0; for example, a wired count of 5
      // becomes 4. This matches the unwired case, which stores 0 to count-1.
      Gh1Expression.Wrap(step, "x-1");
      return step;
    }

    internal static void Hide(IDocumentObject obj)
    {
      // Used on aides and on a grid whose cells are shown through an aide; the flag also keeps the
      // old preview setting from being carried over.
      obj.Display = ObjectDisplay.Hidden;
      obj.CustomValues.Set("DoNotMigratePreview", true);
    }
  }

  internal sealed class Gh1RectangularGridMigrator : IMigrateComponent
  {
    private readonly Func<Component> _factory;
    /// <summary>
    /// Pairs of (Grasshopper 1 input, Grasshopper 2 input); the array length is also the minimum
    /// number of inputs required.
    /// </summary>
    private readonly (int Gh1, int Gh2)[] _inputs;

    internal Gh1RectangularGridMigrator(string gh1Id, Func<Component> factory, params (int, int)[] inputs)
    {
      Grasshopper1Id = new Guid(gh1Id);
      _factory = factory;
      _inputs = inputs;
    }

    public Guid Grasshopper1Id { get; }

    IDocumentObject IMigrateComponent.Migrate(IGH_Component component)
    {
      if (component.InputCount < _inputs.Length)
        throw new MigrationException($"Grasshopper 1 component {Grasshopper1Id} " +
                                     $"does not have {_inputs.Length} inputs.");
      if (component.OutputCount < 2)
        throw new MigrationException($"Grasshopper 1 component {Grasshopper1Id} " +
                                     "does not have a cells and a points output.");

      Component main = _factory();
      component.TransferInputs(main, _inputs);
      // Outputs are crossed: old output 0 (cells) goes to new output 1, and old output 1 (points)
      // goes to new output 0.
      component.TransferOutputs(main, (0, 1), (1, 0));
      return main;
    }
  }

  internal sealed class Gh1CellGridMigrator : IMigrateComponent
  {
    private readonly Func<Component> _factory;
    /// <summary>
    /// Used when an unwired count has no stored value, giving the index range 0 to 4.
    /// </summary>
    private const int DefaultCount = 5;

    internal Gh1CellGridMigrator(string gh1Id, Func<Component> factory)
    {
      Grasshopper1Id = new Guid(gh1Id);
      _factory = factory;
    }

    public Guid Grasshopper1Id { get; }

    IDocumentObject IMigrateComponent.Migrate(IGH_Component component)
    {
      if (component.InputCount < 4)
        throw new MigrationException($"Grasshopper 1 component {Grasshopper1Id} " +
                                     "does not have a plane, a size and two extents.");
      if (component.OutputCount < 2)
        throw new MigrationException($"Grasshopper 1 component {Grasshopper1Id} " +
                                     "does not have a cells and a points output.");

      Component main = _factory();
      // Plane goes to input 0 and size to input 3; new inputs 1 and 2 take the two counts handled
      // by the loop below.
      component.TransferInputs(main, (0, 0), (1, 3));

      List<int> wired = new List<int>();
      // Old inputs 2 and 3 are the counts for new inputs 1 and 2; wired ones are only recorded
      // here and are replaced by step parameters later.
      for (int i = 0; i < 2; i++)
      {
        IGH_Param ghCount = component.Input(2 + i);
        if (ghCount.SourceCount > 0)
        {
          wired.Add(i);
          continue;
        }

        // An unwired count becomes a persistent index range on the new component.
        var persistent = Gh1Persistent.ReadAll<int>(ghCount);
        // Only the first stored value is used; for example, a stored 3 becomes the interval 0 to
        // 2.
        int count = persistent.Count > 0 ? persistent[0] : DefaultCount;
        IGH_Param.SetPersistent(main.Parameters.Input(1 + i),
          new Interval(0, count - 1));
      }

      // Points are only rebuilt when something reads them; an unread points output is not
      // transferred at all.
      bool points = component.Output(1).TargetCount > 0;
      // With no wired counts and no point consumers, the bare grid is returned without a wrapper.
      if (wired.Count == 0 && !points)
      {
        component.TransferOutputs(main, (0, 1));
        return main;
      }

      var wrapper = new Grasshopper2.Doc.Migration.MultiObjectWrapper(component.Name);
      wrapper.Add("grid", main);

      for (int k = 0; k < wired.Count; k++)
      {
        int i = wired[k];
        IntegerParameter step = Gh1Grid.CreateCountStep(component.Input(2 + i));
        string name = $"count{i}";
        wrapper.Add(name, step);
        // Each step feeds the grid input that matches its count, grid[1] or grid[2].
        wrapper.Connect(name, $"grid[{1 + i}]", 0, k == 0);
        // From the second step on, each step is moved down by 45 per position, so two steps don't
        // sit on top of each other.
        if (k > 0) step.Attributes.Move(0, 45 * k);
      }

      // The cells output is transferred the same way in this path as in the early return above.
      component.TransferOutputs(main, (0, 1));

      if (points)
      {
        // The points are taken as the centres of the cells.
        var centre = new PolygonCentre();
        Gh1Grid.Hide(centre);
        wrapper.Add("centre", centre);
        // The grid's cells output (1) feeds the centre component, whose output then takes over the
        // old points output.
        wrapper.Connect("grid[1]", "centre[0]", 40);
        component.Output(1).Transfer(centre.Parameters.Output(0));
      }

      return wrapper;
    }
  }

  internal sealed class Gh1RadialGridMigrator : IMigrateComponent
  {
    /// <summary>
    /// Passed to the points aide; the table sets it for one of the two radial ids.
    /// </summary>
    private readonly bool _omitOuterRing;

    internal Gh1RadialGridMigrator(string gh1Id, bool omitOuterRing)
    {
      Grasshopper1Id = new Guid(gh1Id);
      _omitOuterRing = omitOuterRing;
    }

    public Guid Grasshopper1Id { get; }

    IDocumentObject IMigrateComponent.Migrate(IGH_Component component)
    {
      if (component.InputCount < 4)
        throw new MigrationException($"Grasshopper 1 component {Grasshopper1Id} " +
                                     "does not have a plane, a size and two extents.");
      if (component.OutputCount < 2)
        throw new MigrationException($"Grasshopper 1 component {Grasshopper1Id} " +
                                     "does not have a cells and a points output.");

      // The new radial grid expects planes with swapped axes, so persistent planes are
      // flipped here and wired planes pass through a flip component.
      var main = new RadialGrid { Structure = GridStructure.Rows };
      // Size and the two extents go to new inputs 3, 2 and 1, in reverse order; the plane (old
      // input 0) is handled separately below.
      component.TransferInputs(main, (1, 3), (2, 2), (3, 1));

      IGH_Param ghPlane = component.Input(0);
      bool wired = ghPlane.SourceCount > 0;
      if (!wired)
      {
        var persistent = Gh1Persistent.ReadAll<Plane>(ghPlane);
        // An unwired plane with no stored value defaults to world XY, so the new grid always
        // receives at least one flipped plane.
        if (persistent.Count == 0) persistent.Add(Plane.WorldXY);
        var planes = new object[persistent.Count];
        for (int i = 0; i < persistent.Count; i++)
          planes[i] = new Plane(persistent[i].Origin,
            persistent[i].YAxis, persistent[i].XAxis);
        IGH_Param.SetPersistent(main.Parameters.Input(0), planes);
      }

      bool cells = component.Output(0).TargetCount > 0;
      bool points = component.Output(1).TargetCount > 0;
      // A bare grid is only possible when the plane needs no flip component and neither output
      // needs an aide.
      if (!wired && !cells && !points)
      {
        component.TransferOutputs(main, (0, 1), (1, 0));
        return main;
      }

      var wrapper = new Grasshopper2.Doc.Migration.MultiObjectWrapper(component.Name);
      if (wired)
      {
        var flip = new FlipPlane();
        component.TransferInputs(flip, (0, 0));
        wrapper.Add("flip", flip);
      }

      wrapper.Add("grid", main);
      // A wired plane reaches the grid through the flip component, not directly.
      if (wired) wrapper.Connect("flip[0]", "grid[0]");

      if (cells)
      {
        // The cells pass through an aide that straightens their arcs.
        Gh1Grid.Hide(main);
        // The grid is hidden above because its cells are now shown through this aide.
        var edges = new RadialCellsMigration();
        wrapper.Add("cells", edges);
        wrapper.Connect("grid[1]", "cells[0]");

        IGH_Param gh = component.Output(0);
        gh.TransferModifiers(main.Parameters.Output(1));
        gh.TransferExpression(main.Parameters.Output(1));
        // The old output's modifiers and expression stay on the grid's unstraightened cells
        // output; only its instance id moves to the aide's output.
        gh.TransferInstanceId(edges.Parameters.Output(0));
      }
      else
      {
        component.TransferOutputs(main, (0, 1));
      }

      if (points)
      {
        // The points pass through an aide that repeats the centre point once per spoke.
        var voronoi = new RadialPointsMigration
        {
          OmitOuterRing = _omitOuterRing
        };
        Gh1Grid.Hide(voronoi);
        wrapper.Add("points", voronoi);
        // The points aide reads grid[0], the points output, and leaves the cells output to the
        // cells aide.
        wrapper.Connect("grid[0]", "points[0]", cells ? 40 : 0);
        component.Output(1).Transfer(voronoi.Parameters.Output(0));
      }
      else
      {
        // Without point consumers, the old points output maps straight onto the grid's output 0.
        component.TransferOutputs(main, (1, 0));
      }

      return wrapper;
    }
  }

  public sealed class Gh1GridMigrators : IMigrationTable
  {
    IEnumerable<IMigrateBase> IMigrationTable.CreateMigrators()
    {
      // For square grids, old input 1 (size) goes to new input 3, and old inputs 2 and 3 go to new
      // inputs 1 and 2.
      yield return new Gh1RectangularGridMigrator("717a1e25-a075-4530-bc80-d43ecc2500d9",
        () => new SquareGrid { Structure = GridStructure.Rows },
        (0, 0), (1, 3), (2, 1), (3, 2));
      yield return new Gh1RectangularGridMigrator("40efea60-1902-4c28-8020-27abbb7a1449",
        () => new SquareGrid { Structure = GridStructure.Rows },
        (0, 0), (1, 3), (2, 1), (3, 2));
      // Rectangle grids have five inputs: old inputs 1 and 2 go to new inputs 3 and 4, and old
      // inputs 3 and 4 go to new inputs 1 and 2.
      yield return new Gh1RectangularGridMigrator("1a25aae0-0b56-497a-85b2-cc5bf7e4b96b",
        () => new RectangleGrid { Structure = GridStructure.Rows },
        (0, 0), (1, 3), (2, 4), (3, 1), (4, 2));
      yield return new Gh1RectangularGridMigrator("fdedcd0a-ad40-4307-959d-d2891e2f533e",
        () => new RectangleGrid { Structure = GridStructure.Rows },
        (0, 0), (1, 3), (2, 4), (3, 1), (4, 2));
      yield return new Gh1CellGridMigrator("125dc122-8544-4617-945e-bb9a0c101c50",
        () => new HexagonGrid { Structure = GridStructure.Rows });
      yield return new Gh1CellGridMigrator("86a9944b-dea5-4126-9433-9e95ff07927a",
        () => new TriangleGrid { Structure = GridStructure.Rows });
      yield return new Gh1RadialGridMigrator("66eedc35-187d-4dab-b49b-408491b1255f", false);
      // The second radial id turns on OmitOuterRing in the points aide.
      yield return new Gh1RadialGridMigrator("773183d0-8c00-4fe4-a38c-f8d2408b7415", true);
    }
  }
}

namespace VectorComponents.Distribution
{
  /// <summary>
  /// Replaces the arcs of a radial grid's cells with straight edges.
  /// </summary>
  [GrasshopperIO.IoId("00000000-2dfe-4bd0-9524-23aa1a29a00b")]
  [Grasshopper2.Author("PatK")]
  public sealed class RadialCellsMigration : MigrationAideComponent
  {
    /// <inheritdoc />
    public RadialCellsMigration() : base("Radial Cells",
      "Replace the arcs of radial grid cells with straight edges.",
      "Vector", "Spread") { }

    /// <inheritdoc />
    public RadialCellsMigration(GrasshopperIO.IReader reader) : base(reader) { }

    /// <inheritdoc />
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddCurve("Cells", "Cl", "Radial grid cells.",
        Access.Item, Requirement.MustExist);
    }

    /// <inheritdoc />
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddCurve("Cells", "Cl", "Straight-edged cells.",
        Access.Item);
    }

    /// <inheritdoc />
    protected override void Process(IDataAccess access)
    {
      // A value that is not already a curve is converted through the curve assistant, if one was
      // supplied.
      access.GetItemWithCurveAssistant(0, out object obj, out var assistant);
      // Only polycurves with at least two segments are rebuilt; a single-segment curve passes
      // through unchanged.
      if ((obj as Curve ?? assistant?.ConvertToRhinoCurve(obj))
        is PolyCurve { SegmentCount: > 1 } cell)
      {
        var edge = new Polyline(cell.SegmentCount + 1);
        // Each segment contributes its start point and the final end point closes the list; four
        // segments therefore give five points.
        for (int i = 0; i < cell.SegmentCount; i++) edge.Add(cell.SegmentCurve(i).PointAtStart);
        edge.Add(cell.PointAtEnd);
        access.SetItem(0, new PolylineCurve(edge));
      }
      else
      {
        // Anything else passes through untouched.
        access.SetItem(0, obj);
      }
    }
  }

  /// <summary>
  /// Repeats a radial grid's centre point once per spoke, optionally leaving out
  /// the outer ring.
  /// </summary>
  [GrasshopperIO.IoId("00000000-d1cf-4055-a4ed-628658d71039")]
  [Grasshopper2.Author("PatK")]
  public sealed class RadialPointsMigration : MigrationAideComponent
  {
    /// <summary>
    /// Whether the outermost ring of each grid is left out.
    /// </summary>
    public bool OmitOuterRing
    {
      // Kept in custom values rather than in a field, so the value set by the migrator stays on
      // the component.
      get => CustomValues.Get(nameof(OmitOuterRing), false);
      set => CustomValues.Set(nameof(OmitOuterRing), value);
    }

    /// <inheritdoc />
    public RadialPointsMigration() : base("Radial Points",
      "Repeat the centre point of a radial grid once per spoke.",
      "Vector", "Spread") { }

    /// <inheritdoc />
    public RadialPointsMigration(GrasshopperIO.IReader reader) : base(reader) { }

    /// <inheritdoc />
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddPoint("Points", "Pt", "Radial grid points, structured as rings.",
        Access.Tree, Requirement.MustExist);
    }

    /// <inheritdoc />
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddPoint("Points", "Pt", "Radial grid points with a full centre ring.",
        Access.Tree);
    }

    /// <inheritdoc />
    protected override void Process(IDataAccess access)
    {
      // If the tree can't be read, no output is set.
      if (!access.GetTree<Point3d>(0, out Tree<Point3d> tree)) return;

      Paths paths = tree.Paths;
      // Lets a centre path check in constant time whether its ring 1 path exists.
      var have = new HashSet<Path>(paths.Forwards);

      // When the outer ring is omitted, find the highest ring index of each grid.
      var last = new Dictionary<Path, int>();
      if (OmitOuterRing)
      {
        foreach (Path p in paths.Forwards)
        {
          Path grid = GridOf(p);
          // For example, paths {0;0}, {0;1} and {0;2} give last[{0}] = 2.
          if (!last.TryGetValue(grid, out int seen) || p.LastElement > seen)
            last[grid] = p.LastElement;
        }
      }

      var forward = new List<Path>();
      var twigs = new List<Twig<Point3d>>();
      foreach (Path path in paths.Forwards)
      {
        // Only reached with OmitOuterRing set, when every grid has an entry in last; in the
        // example above, {0;2} is dropped.
        if (OmitOuterRing && last[GridOf(path)] == path.LastElement) continue;

        Twig<Point3d> twig = tree.Twigs[path];

        // A single centre point is repeated to match the length of the next ring.
        if (path.LastElement == 0 && twig.LeafCount == 1)
        {
          // For example, a one-point centre at {0;0} next to an 8-point ring at {0;1} becomes 8
          // copies of the centre.
          Path rings = path.ReplaceLastElement(1);
          // Without a ring 1, the centre stays a single point.
          if (have.Contains(rings))
          {
            Pear<Point3d> centre = twig[0];
            for (int i = 1; i < tree.Twigs[rings].LeafCount; i++) twig = twig.Add(centre);
          }
        }

        forward.Add(path);
        twigs.Add(twig);
      }

      // Paths and twigs are appended in the same order, so each path lines up with its twig.
      access.SetTree(0, Garden.TreeFromTwigs(new Paths(forward), twigs));
    }

    /// <summary>
    /// The path of the grid a ring belongs to.
    /// </summary>
    private static Path GridOf(Path ring) => ring.RemoveLastElement() ?? Path.Zero;
  }
}
