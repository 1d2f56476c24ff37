using Consol = Grasshopper2.Types.Constraints.Consol;

namespace Grasshopper2.Types.Constraints
{
  /// <summary>One constraint row, the cells an editor puts in the columns.

  internal class SketchConstraintRow
  {
    /// <summary>
    /// Both arrays hold one slot per column, indexed by the column's enum value.
    /// </summary>
    public string [] Texts { get; } = new string [SketchConstraintRows.Columns.Length];
    public double [] Numbers { get; } = new double [SketchConstraintRows.Columns.Length];

    public SketchConstraintRow (Consol.ID id) => Id = id;

    public Consol.ID Id { get; }

    /// <summary>The position of the row in the list.

    public int Order { get; set; }

    /// <summary>Whether the row can be edited.

    public bool Editable { get; set; }

    /// <summary>Whether the constraint is redundant.

    public bool Redundant { get; set; }

    /// <summary>Whether the constraint is not met.

    public bool NotMet { get; set; }

    public string Text (SketchConstraintColumn column) => Texts [(int) column];
    public double Number (SketchConstraintColumn column) => Numbers [(int) column];

    /// <summary>
    /// Number defaults to NaN, so a cell with text alone reads as having no number.
    /// </summary>
    public void Set (SketchConstraintColumn column, string text, double number = double.NaN)
    {
      Texts [(int) column] = text;
      Numbers [(int) column] = number;
    }
  }
}
