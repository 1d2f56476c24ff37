/*
 * Turns a bump function into draggable grips on a graph and rebuilds the function from them after
 * each edit. Index 0 is a cross grip whose height sets the baseline. Each bump k (starting at 1)
 * has a centre-and-height grip at index k and a radius grip at index -k, whose parent is k. After
 * any change, the handler moves every radius grip back onto the baseline height, and
 * CreateFromArguments pairs each positive grip with its negative partner. The bump shape is kept
 * apart from the grips in _shape. It is written under "BumpShape" and changed from the context
 * menu.
 */
using Eto.Forms;
using Grasshopper;
using Grasshopper.Extensions;
using Grasshopper.UI;
using Grasshopper.UI.Graphing;
using GrasshopperIO;
using Rhino.Geometry;
using System.Collections.Generic;

namespace Grasshopper.Types.Functions.Standard
{
  [IoId("00000000-882a-43f7-87e0-90857fefda7c")]
  sealed class BumpFunctionUi : FunctionUi<BumpFunction>
  {
    /// <summary>
    /// The shape is not tied to any grip, so it has to be stored and restored on its own next to
    /// the grip arguments.
    /// </summary>
    BumpFunction.BumpShape _shape;

    public BumpFunctionUi(BumpFunction function) : base(function, Icon.AbstractIcon.FromName("BumpFunction"))
    {
      _shape = function.Shape;

      Arguments.AddVector(0, int.MinValue, new Nomen("Base line", "The base line elevation of the function."),
        new Point2d(0, function.Baseline), GripShape.Cross);

      for (int i = 0; i < function.BumpCount; i++)
      {
        // Indices start at 1 because 0 is taken by the baseline grip. The matching radius grip
        // uses the negated index, so it can be found from its bump.
        var index = i + 1;
        var bump = function[i];
        var v = new Point2d(bump.Centre, function.Baseline + bump.Amplitude);
        var h = new Point2d(bump.Centre + bump.Radius, function.Baseline);

        Arguments.AddVector(index, int.MinValue, NomenA, v, GripShape.OpenDisc);
        Arguments.AddVector(-index, index, NomenB, h, GripShape.SolidDisc, GripFlourish.BoxFromParent);
      }

      Arguments.ArgumentsChanged += ArgumentsChangedHandler;
    }

    public BumpFunctionUi(IReader reader) : base(reader)
    {
      // The key and the int cast must match Store.
      _shape = (BumpFunction.BumpShape)reader.Integer32("BumpShape");
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);
      // Written after the base data, under the same key the reader constructor reads.
      writer.Integer32("BumpShape", (int)_shape);
    }

    void ArgumentsChangedHandler(object sender, ArgumentEventArgs e)
    {
      // Only the height of the baseline grip matters; its x is never used.
      Arguments[0].AsVector(out var base0);
      var baseline = base0.Location.Y;

      // Events stay suspended while radius grips are reassigned, so these changes do not raise
      // ArgumentsChanged and re-enter this handler.
      Arguments.SuspendEvents = true;
      foreach (var v in Arguments.AllVectors)
        if (v.Index < 0) v.TryAssignValue(new Point2d(v.Location.X, baseline));
      Arguments.SuspendEvents = false;
    }

    static readonly Nomen NomenA = new Nomen("Bump", "Centre and magnitude of bump.");
    static readonly Nomen NomenB = new Nomen("Radius", "Horizontal extent of bump.");

    #region function creation

    public override bool CanInsertVector(Point2d location, out Point2d actualLocation)
    {
      actualLocation = location;
      return true;
    }
    /// <summary>
    /// Only bump grips can be removed; the baseline and radius grips cannot be picked for removal
    /// on their own.
    /// </summary>
    protected override bool CanRemoveVector(VectorArgument v) => v.Index > 0;
    protected override bool VariableArguments => true;

    public override bool TryInsertVector(Point2d location)
    {
      // The new bump takes the lowest free index, and its radius grip takes the negated index,
      // keeping the k/-k pairing.
      var index = Arguments.LowestUnusedIndex();
      Arguments.AddVector(index, NomenA, location);
      // The radius grip starts one unit to the right of the new centre.
      Arguments.AddVector(-index, index, NomenB, new Point2d(location.X + 1, 0d), GripShape.SolidDisc, GripFlourish.BoxFromParent);
      return true;
    }
    public override bool TryRemoveVectors(VectorArgument[] vectors)
    {
      foreach (var argument in vectors)
        if (argument.Index > 0) Arguments.Delete(argument.Index);
      return true;
    }

    #endregion

    protected override BumpFunction CreateFromArguments()
    {
      Arguments[0].AsVector(out var base0);
      var baseline = base0.Location.Y;

      var list = new List<Bump>();
      foreach (var v in Arguments.AllVectors)
        if (v.Index > 0)
        {
          // Each bump grip at index k reads its partner at -k. For example, with baseline 1,
          // centre grip (2, 3) and radius grip (2.5, 1), this gives Bump(2, 0.5, 2).
          Arguments[-v.Index].AsVector(out var radius);
          var centre = v.Location.X;
          // Horizontal distance from the centre to the radius grip.
          var a = radius.Location.X - v.Location.X;
          // Height of the bump grip above the baseline; it is negative when the grip is below.
          var r = v.Location.Y - baseline;
          list.Add(new Bump(centre, a, r));
        }

      return new BumpFunction(baseline, _shape, list.ToArray());
    }

    public override void PopulateMenu(ContextMenu menu, Point2d coordinate, Argument parameter)
    {
      // Each item is checked when it matches the current _shape, so the menu shows which shape is
      // active.
      menu.AddItem(Cmd.CreateCheck("Block", "Rectangular block shape", _shape == BumpFunction.BumpShape.Block, (sender, e) =>
      {
        SetShape(BumpFunction.BumpShape.Block);
      }));

      menu.AddItem(Cmd.CreateCheck("Triangle", "Triangular block shape", _shape == BumpFunction.BumpShape.Triangle, (sender, e) =>
      {
        SetShape(BumpFunction.BumpShape.Triangle);
      }));

      menu.AddItem(Cmd.CreateCheck("Cosine", "Sinusoidal block shape", _shape == BumpFunction.BumpShape.Cosine, (sender, e) =>
      {
        SetShape(BumpFunction.BumpShape.Cosine);
      }));

      menu.AddItem(Cmd.CreateCheck("Gaussian", "Gaussian block shape", _shape == BumpFunction.BumpShape.Gaussian, (sender, e) =>
      {
        SetShape(BumpFunction.BumpShape.Gaussian);
      }));

      base.PopulateMenu(menu, coordinate, parameter);
    }

    private void SetShape(BumpFunction.BumpShape shape)
    {
      _shape = shape;
      // Once the shape is stored, the change is announced so the function is rebuilt with it.
      OnFunctionChanged();
    }
  }
}
