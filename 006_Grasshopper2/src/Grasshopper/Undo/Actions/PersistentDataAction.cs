using Grasshopper.Data;
using Grasshopper.Doc;
using Grasshopper.Parameters;
using Grasshopper.UI.Icon;
using GrasshopperIO;
using GrasshopperIO.Serialization;
using Grasshopper.Extensions;

namespace Grasshopper.Undo.Actions
{
  /// <summary>
  /// Represents a <see cref="UndoAction"/> for state changes for <see cref="IParameter"/>s that use the <see cref="IParameter{T}.SimpleTree"/> property.
  /// </summary>
  [IoId("00000000-3D0B-46CE-9370-059E4F011F28")]
  public sealed class PersistentDataAction : ObjectAction<IParameter>
  {
    static readonly IIcon _icon = AbstractIcon.FromResource(typeof(PersistentDataAction));

    /// <summary>
    /// Creates an action that during undo will record all persistent data a parameter contains.
    /// The action must be initialized before the values it will manipulate are changed, otherwise it will not be able to restore the values to the original state.
    /// </summary>
    public PersistentDataAction(IParameter parameter) : base(parameter.InstanceId, Effects.ExpireSolution)
    {
      // The data is captured at construction, so the action must be created before the parameter
      // data changes.
      Data = parameter.PersistentDataWeak;
    }

    public PersistentDataAction(IReader reader) : base(reader)
    {
      // A missing "Tree" entry means the stored data was null, which matches Store skipping null
      // data.
      reader = reader.FindReader("Tree");
      if (reader == null)
      {
        Data = null;
        return;
      }
      Data = Garden.ReadITree(reader);
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);
      if (Data != null)
        Garden.WriteITree(writer.CreateWriter("Tree"), Data);
    }

    public override IIcon Icon => _icon;

    public ITree Data
    {
      get;
      private set;
    }

    /// <summary>
    /// Undo swaps the stored tree with the parameter's current tree, so redo can call the same
    /// method to swap back.
    /// </summary>
    protected override void PerformUndoInternalT(Document doc, IParameter obj)
    {
      var data = obj.PersistentDataWeak;
      obj.PersistentDataWeak = Data;
      Data = data;
    }

    protected override void PerformRedoInternalT(Document doc, IParameter obj)
    {
      PerformUndoInternalT(doc, obj);
    }

    /// <summary>
    /// Never replaced or combined, so any record containing this action cannot be merged.
    /// </summary>
    public override bool CanReplace(Action action) => false;

    public override bool CanCombine(Action action) => false;
  }
}
