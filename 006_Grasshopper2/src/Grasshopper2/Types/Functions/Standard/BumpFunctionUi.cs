/*
 * Builds the editable grips for a bump function and turns them back into one. Argument 0 is a
 * baseline grip that only moves vertically. Each bump n from 1 up has a centre grip at index n,
 * whose height above the baseline is the amplitude, and a child radius grip at index -n, whose
 * horizontal offset from the centre is the radius. A change handler keeps every radius grip at the
 * baseline height, and CreateFromArguments reads the grips back into Bump values. The shape is
 * shared by all bumps; it lives in _shape, is changed from the context menu and is stored next to
 * the arguments.
 */
using System;
using System.Collections.Generic;

using Eto.Forms;

using GrasshopperIO;

using Grasshopper2.Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using Grasshopper2.UI.Icon;

using Rhino.Geometry;

namespace Grasshopper2.Types.Functions.Standard;

/// <summary>
/// User interface for a bump function.
/// </summary>
[IoId("00000000-882a-43f7-87e0-90857fefda7c")]
sealed class BumpFunctionUi : FunctionUi<BumpFunction>
{
  static readonly Nomen NomenA = new Nomen(
    "Bump",
    "Centre and magnitude of bump.");

  static readonly Nomen NomenB = new Nomen(
    "Radius",
    "Horizontal extent of bump.");

  /// <summary>
  /// The shape has no grip of its own, so it is kept here and reaches the function only through
  /// CreateFromArguments.
  /// </summary>
  BumpFunction.BumpShape _shape;

  /// <summary>
  /// Creates a new instance of the user interface.
  /// </summary>
  /// <param name="function">Function to create user interface for.</param>
  public BumpFunctionUi(BumpFunction function)
    : base(function, AbstractIcon.FromName(nameof(BumpFunction)))
  {
    // With baseline 0 and Bump(4, 1, 1), the centre grip sits at (4, 1) and the radius grip at (5,
    // 0).
    _shape = function.Shape;

    Arguments.AddVector(
      index: 0,
      parentIndex: int.MinValue,
      nomen: new(
        "Base line",
        "The base line elevation of the function."),
      new Point2d(0, function.Baseline),
      GripShape.Cross,
      GripFlourish.None).Motion = GripMotion.Vertical;

    for (int i = 0; i < function.BumpCount; i++)
    {
      int index = i + 1;

      // Bumps are indexed from 1 upwards; the radius of each bump
      // is controlled by a second argument with the negated index.

      var bump = function[i];

      var centre = new Point2d(bump.Centre, function.Baseline + bump.Amplitude);
      var edge = new Point2d(centre.X + bump.Radius, function.Baseline);

      // This is the point which defines an individual bump.
      Arguments.AddVector(
        index: index,
        parentIndex: int.MinValue,
        nomen: NomenA,
        centre,
        GripShape.OpenDisc,
        GripFlourish.None);

      // This is the point which defines the radius of an individual bump.
      Arguments.AddVector(
        index: -index,
        parentIndex: index,
        nomen: NomenB,
        edge,
        GripShape.SolidDisc,
        GripFlourish.BoxFromParent);
    }

    Arguments.ArgumentsChanged += ArgumentsChangedHandler;
  }

  /// <summary>
  /// Serialisation constructor.
  /// </summary>
  public BumpFunctionUi(IReader reader)
    : base(reader)
  {
    // Reads the shape written by Store under "BumpShape", then sets the baseline grip back to
    // vertical-only motion.
    _shape = (BumpFunction.BumpShape)reader.Integer32("BumpShape");

    var arg = Arguments.FindVector(0);
    if (arg != null)
    {
      arg.Motion = GripMotion.Vertical;
    }
  }

  /// <inheritdoc/>
  public override void Store(IWriter writer)
  {
    base.Store(writer);
    writer.Integer32("BumpShape", (int)_shape);

  }

  // This keeps all radius arguments at the elevation of the base line argument.
  void ArgumentsChangedHandler(object sender, ArgumentEventArgs e)
  {
    Arguments[0].AsVector(out var centreArg);
    double baseline = centreArg.Location.Y;

    // Events are suspended so that moving the radius grips here raises no further change events
    // while the handler runs.
    Arguments.SuspendEvents = true;
    foreach (var va in Arguments.AllVectors)
    {
      // Only radius grips have negative indices; the baseline is 0 and bump centres are positive.
      if (va.Index < 0)
        va.TryAssignValue(new(va.Location.X, baseline));
    }
    Arguments.SuspendEvents = false;
  }

  /// <inheritdoc/>
  public override bool CanInsertVector(Point2d location, out Point2d actualLocation)
  {
    // The click location is taken as is: it becomes the new bump's centre, with no snapping to the
    // curve.
    actualLocation = location;
    return true;
  }

  /// <inheritdoc/>
  protected override bool CanRemoveVector(VectorArgument v) => v.Index > 0;

  /// <inheritdoc/>
  protected override bool VariableArguments => true;

  /// <inheritdoc/>
  public override bool TryInsertVector(Point2d location)
  {
    // Uses the lowest unused index, so its negation names the matching radius grip, the same
    // pairing the constructor sets up.
    int ix1 = Arguments.LowestUnusedIndex();

    Arguments.SuspendEvents = true;
    Arguments.AddVector(
      index : ix1,
      nomen : NomenA,
      location);

    Arguments.AddVector(
      index: -ix1,
      parentIndex: ix1,
      nomen: NomenB,
      new Point2d(location.X + 1, 0),
      GripShape.SolidDisc,
      GripFlourish.BoxFromParent);
    Arguments.SuspendEvents = false;
    // Both grips are reported together in one notification once events are back on.
    Arguments.OnArgumentsAdded(new[] { ix1, -ix1 });

    return true;
  }

  /// <inheritdoc/>
  public override bool TryRemoveVectors(VectorArgument[] vectors)
  {
    // Only centre grips are acted on; radius grips in the selection are skipped.
    foreach (var v in vectors)
    {
      if (v.Index > 0)
        Arguments.Delete(v.Index, true);
    }

    return true;
  }

  /// <inheritdoc/>
  protected override BumpFunction CreateFromArguments()
  {
    Arguments[0].AsVector(out var centreArg);
    double baseline = centreArg.Location.Y;

    var bumps = new List<Bump>();

    foreach (var a in Arguments.AllVectors)
    {
      if (a.Index > 0)
      {
        // Every bump argument (positive index) has a corresponding radius
        // argument at the negated index.

        Arguments[-a.Index].AsVector(out var radiusArg);
        double x = a.Location.X;
        // Signed offset, so a radius grip dragged left of its centre gives a negative radius; Bump
        // uses its absolute value for the extent.
        double radius = radiusArg.Location.X - a.Location.X;
        // Amplitude is measured from the baseline, so moving the baseline grip alone changes every
        // bump's amplitude.
        double amplitude = a.Location.Y - baseline;

        bumps.Add(new(x, radius, amplitude));
      }
    }

    return new(baseline, _shape, bumps.ToArray());
  }

  /// <inheritdoc/>
  public override void PopulateMenu(ContextMenu menu, Point2d coordinate, Argument parameter)
  {
    menu.AddItem(Cmd.CreateCheck("Block", "Rectangular block shape", _shape == BumpFunction.BumpShape.Block,
      (sender, e) => { SetShape(BumpFunction.BumpShape.Block); }));

    menu.AddItem(Cmd.CreateCheck("Triangle", "Triangular block shape", _shape == BumpFunction.BumpShape.Triangle,
      (sender, e) => { SetShape(BumpFunction.BumpShape.Triangle); }));

    menu.AddItem(Cmd.CreateCheck("Cosine", "Sinusoidal block shape", _shape == BumpFunction.BumpShape.Cosine,
      (sender, e) => { SetShape(BumpFunction.BumpShape.Cosine); }));

    menu.AddItem(Cmd.CreateCheck("Gaussian", "Gaussian block shape", _shape == BumpFunction.BumpShape.Gaussian,
      (sender, e) => { SetShape(BumpFunction.BumpShape.Gaussian); }));

    base.PopulateMenu(menu, coordinate, parameter);
  }

  void SetShape(BumpFunction.BumpShape shape)
  {
    _shape = shape;
    // The new shape takes effect only when the function is rebuilt, because CreateFromArguments is
    // where _shape is read.
    OnFunctionChanged();
  }

}
