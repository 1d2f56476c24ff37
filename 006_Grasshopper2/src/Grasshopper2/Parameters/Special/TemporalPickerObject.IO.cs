using GrasshopperIO;

using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.UI;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;

namespace Grasshopper2.Parameters.Special;

[IoId("00000000-bff5-404f-b716-6f02676e8f30")]
[Author("ObleDor")]
public sealed class TemporalPickerObject : Parameter<DateTime>, ISolutionPriority
{
  private DateTime _value;

  public TemporalPickerObject()
    : this("tmp", DateTime.UtcNow)
  {
  }

  public TemporalPickerObject(string userName, DateTime value)
    : base(
      new Nomen("Date Picker", "A picker for selecting a moment in time.", "Params", "Input", 0, Rank.Obscure, null),
      Access.Item)
  {
    UserName = userName;
    _value = value;

    UpdatePersistentData();
  }

  protected override IAttributes CreateAttributes() => new TemporalPickerAttributes(this);

  public override void AppendToInputPanel(InputPanel panel) => AppendUserNameInput(panel);

  /// <summary>
  /// Stores the value, without its sub-second part, as the persistent data.
  /// </summary>
  private void UpdatePersistentData()
  {
    var date = Date;
    // Rebuilding from the parts down to seconds drops milliseconds and ticks but keeps the Kind.
    date = new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second, date.Kind);

    PersistentData = Garden.TreeFromList(new[] { date }, null, null);

    // Document is null before the object is added, e.g. while the constructor runs, so no expiry
    // is scheduled then.
    Document?.Solution.DelayedExpire(this);
  }

  /// <summary>
  /// Gets or sets the temporal value, and takes care of updating the persistent data.
  /// </summary>
  public DateTime Date
  {
    get => _value;
    // Setting the same value does nothing, so repeated picker events do not rebuild the data or
    // expire the solution.
    internal set
    {
      if (_value != value)
      {
        _value = value;
        UpdatePersistentData();
      }
    }
  }

  public TemporalPickerObject(IReader reader)
    : base(reader)
  {
    // The stored date is read before the persistent data is rebuilt from it.
    _value = reader.DateTime("Date");

    (Attributes as ComplexPickerAttributes)?.UpdateGripsFromOwner();

    UpdatePersistentData();
  }

  public override void Store(IWriter writer)
  {
    base.Store(writer);

    writer.DateTime("Date", Date);
  }

  /// <summary>
  /// Undo/Redo Action.
  /// </summary>
  [IoId("00000000-c36d-a084-9177-4154beea89a5"), UiName("Date")]
  internal sealed class TemporalPickerUndoAction : ObjectAction
  {
    private DateTime Date { get; set; }

    public TemporalPickerUndoAction(TemporalPickerObject picker)
      : base(picker.InstanceId, Effects.ExpireSolution) => Date = picker.Date;

    public TemporalPickerUndoAction(IReader reader)
      : base(reader) => Date = reader.DateTime(nameof(Date));

    public override void Store(IWriter writer)
    {
      base.Store(writer);

      writer.DateTime(nameof(Date), Date);
    }

    /// <summary>
    /// Redo and undo are the same swap: each run restores the stored date and keeps the replaced
    /// one for the next run.
    /// </summary>
    protected override void PerformRedoInternal(Document doc, IDocumentObject obj) => PerformUndoInternal(doc, obj);

    protected override void PerformUndoInternal(Document doc, IDocumentObject obj)
    {
      //TemporalPickerObject is sealed type, so we can use this pattern
      if (obj is TemporalPickerObject picker)
      {
        // Swap logic: Restore the picker to the state stored in this undo record,
        //             while updating this undo record to store the current state for
        //             potential future redo operation.

        (Date, picker.Date) = (picker.Date, Date);
      }
    }
  }
}
