using Eto.Drawing;
using Grasshopper.Extensions;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper.UI.Graphing
{
  /// <summary>
  /// A vector <see cref="Argument"/> that can be assigned <see cref="Point2d"/> values.
  /// </summary>
  [IoId("00000000-A020-4C47-986C-9C1A02173776")]
  public sealed class VectorArgument : Argument
  {
    #region Initialisers

    /// <summary>
    /// Initialises a new vector argument instance.
    /// </summary>
    /// <param name="index">Control index.</param>
    /// <param name="nomen">Parameter nomen.</param>
    /// <param name="initial">Initial value.</param>
    public VectorArgument(int index,  Nomen nomen, Point2d initial)
      :this(index, int.MinValue, nomen, initial, GripShape.OpenDisc, GripFlourish.None)
    {

    }

    /// <summary>
    /// Initialises a new vector argument instance.
    /// </summary>
    /// <param name="index">Control index.</param>
    /// <param name="nomen">Parameter nomen.</param>
    /// <param name="initial">Initial value.</param>
    /// <param name="parentIndex">Control parent index.</param>
    /// <param name="shape">Shape of the control.</param>
    /// <param name="flourish">Decoration of the control.</param>
    public VectorArgument(int index, int parentIndex, Nomen nomen, Point2d initial, GripShape shape, GripFlourish flourish)
      : base(index, parentIndex, nomen)
    {
      // The saved state starts at the initial location, so the first revert goes back to
      // construction time.
      State = initial;
      Location = initial;
      Shape = shape;
      Flourish = flourish;
    }

    /// <summary>
    /// Initialises a new instance from serialised data.
    /// </summary>
    /// <param name="reader">Serialiser that holds the arguemnt.</param>
    public VectorArgument(IReader reader) : base(reader)
    {
      Location = reader.Point2d("Location");
      State = reader.Point2d("State");
      Selected = reader.Boolean("Selected");
      Shape = (GripShape) reader.Integer32("Shape");
      Flourish = (GripFlourish) reader.Integer32("Flourish");
    }

    /// <summary>
    /// Serialises the argument to a serialisation stream.
    /// </summary>
    /// <param name="writer">Serialiser that holds the argument.</param>
    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.Point2d("Location", Location);
      writer.Point2d("State", State);
      writer.Boolean("Selected", Selected);
      writer.Integer32("Shape", (int)Shape);
      writer.Integer32("Flourish", (int)Flourish);
    }

    #endregion

    /// <summary>
    /// Tries to assign a value to this argument. If the value has changed, this command will mutate this instance.
    /// </summary>
    /// <param name="newValue">Input point value.</param>
    /// <returns>True if the value was mutated as a result of this call. In other words, it returns true if the new value is different.</returns>
    public bool TryAssignValue(Point2d newValue)
    {
      // Exact equality, so even a tiny move counts as a change and raises ArgumentChanged.
      if (Location.Equals(newValue))
        return false;
      Location = newValue;
      OnArgumentChanged();
      return true;
    }

    /// <summary>
    /// Gets or sets whether the control is in the selected state.
    /// </summary>
    public bool Selected { get; set; }

    /// <summary>
    /// Gets or sets the drawing shape of the control.
    /// </summary>
    public GripShape Shape { get; set; }

    /// <summary>
    /// Gets or sets the flourish shape of the control.
    /// </summary>
    public GripFlourish Flourish { get; set; }

    /// <summary>
    /// Gets the location of the <see cref="VectorArgument"/>.
    /// </summary>
    public Point2d Location { get; private set; }

    /// <summary>
    /// Gets the saved state location.
    /// </summary>
    public Point2d State { get; private set; }

    /// <summary>
    /// Reverts the value to the last save point.
    /// </summary>
    public void RevertToSavedState()
    {
      // Raises a change only if the location differs from the saved state.
      TryAssignValue(State);
    }

    /// <summary>
    /// Updates save point to current state. Changes to current state can be undone.
    /// </summary>
    public void UpdateSavedState()
    {
      // Only sets the save point; no change event is raised.
      State = Location;
    }
  }
}
