using Eto.Drawing;
using Grasshopper2.Extensions;
using GrasshopperIO;
using Rhino.Geometry;
using System;

namespace Grasshopper2.UI.Graphing
{
  /// <summary>
  /// The vector component of function arguments.
  /// </summary>
  [IoId("00000000-A020-4C47-986C-9C1A02173776")]
  public sealed class VectorArgument : Argument
  {
    /// <summary>
    /// int.MinValue as the parent index marks a vector with no parent argument.
    /// </summary>
    public VectorArgument(int index, Nomen nomen, Point2d initial)
      : this(index, int.MinValue, nomen, initial, GripShape.OpenDisc, GripFlourish.None) { }

    public VectorArgument(int index, int parentIndex, Nomen nomen, Point2d initial, GripShape shape, GripFlourish flourish)
      : base(index, parentIndex, nomen)
    {
      State = initial;
      Location = initial;
      Shape = shape;
      Flourish = flourish;
    }

    /// <inheritdoc />
    public VectorArgument(IReader reader)
      : base(reader)
    {
      // The read order does not have to match Store, because values are looked up by key.
      Location = reader.Point2d("Location");
      State = reader.Point2d("State");
      Selected = reader.Boolean("Selected");
      Shape = (GripShape) reader.Integer32("Shape");
      Flourish = (GripFlourish) reader.Integer32("Flourish");
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);

      writer.Point2d("Location", Location);
      writer.Point2d("State", State);
      writer.Boolean("Selected", Selected);
      writer.Integer32("Shape", (int) Shape);
      writer.Integer32("Flourish", (int) Flourish);
    }
    /// <summary>
    /// Returns false and raises no change event when the value is equal, so reverting to an
    /// unchanged state stays silent.
    /// </summary>
    public bool TryAssignValue(Point2d newValue)
    {
      if (Location.Equals(newValue))
        return false;

      Location = newValue;
      OnArgumentChanged();
      return true;
    }

    /// <summary>
    /// Whether the grip is currently selected.
    /// </summary>
    public bool Selected { get; set; }

    /// <summary>
    /// Grip shape defines the look of the grip.
    /// </summary>
    public GripShape Shape { get; set; }

    /// <summary>
    /// Grip flourish defines how the grip can move.
    /// </summary>
    public GripFlourish Flourish { get; set; }

    /// <summary>
    /// Grip motion defines how the grip can move.
    /// </summary>
    public GripMotion Motion { get; set; }

    /// <summary>
    /// Current location.
    /// </summary>
    public Point2d Location { get; private set; }

    /// <summary>
    /// Most recent solution state.
    /// </summary>
    public Point2d State { get; private set; }

    /// <summary>
    /// Overwrites <see cref="Location"/> with state.
    /// </summary>
    public void RevertToSavedState()
    {
      // Raises ArgumentChanged only if Location actually differs from the saved State.
      TryAssignValue(State);
    }

    /// <summary>
    /// Overwrites <see cref="State"/> with location.
    /// </summary>
    public void UpdateSavedState()
    {
      State = Location;
    }
  }
}
