using System.IO;
using Grasshopper.Doc;
using Grasshopper.UI.Icon;
using GrasshopperIO;
using GrasshopperIO.Serialization;

namespace Grasshopper.Undo.Actions
{
  /// <summary>
  /// Represents a <see cref="UndoAction"/> to add, remove, edit or change custom document values associated with a <see cref="IDocumentObject"/>.
  /// </summary>
  [IoId("00000000-C333-45FE-8C85-0FCB03A5DAB4")]
  public sealed class CustomValueAction : ObjectAction<IDocumentObject>
  {
    static readonly IIcon _icon = AbstractIcon.FromResource(typeof(PersistentDataAction));

    /// <summary>
    /// Creates an action that during undo will record all persistent data associated with an object.
    /// A filter attribute can be used to optionally only include keys that match the filter.
    /// The action must be initialized before the values it will manipulate are changed, otherwise
    /// it may not be able to restore the values to the original state.
    /// The replier method does not evaluate downstreams so should only be used for internal data changes.
    /// </summary>
    public CustomValueAction(IDocumentObject obj, string filter = "*", Effects effects = Effects.ExpireSolution) : base(obj.InstanceId, effects)
    {
      // The custom values are captured at construction, so the action must be created before they
      // change.
      Pattern = filter;
      using (var ms = new MemoryStream())
      {
        IO.WriteStorableToStream(obj.CustomValues, ms);
        Bytes = ms.ToArray();
      }
    }

    public CustomValueAction(IReader reader) : base(reader)
    {
      Pattern = reader.String(nameof(Pattern));
      Bytes = reader.Integer8Array(nameof(Bytes));
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.String(nameof(Pattern), Pattern);
      writer.Integer8Array(nameof(Bytes), Bytes);
    }

    public override IIcon Icon => _icon;

    public string Pattern
    {
      get;
    }

    public byte[] Bytes
    {
      get;
      private set;
    }

    /// <summary>
    /// Undo swaps values: the current values are serialized before the stored ones are restored,
    /// which lets redo reuse this method.
    /// </summary>
    protected override void PerformUndoInternalT(Document doc, IDocumentObject obj)
    {
      byte[] newBytes;
      using (var ms = new MemoryStream())
      {
        IO.WriteStorableToStream(obj.CustomValues, ms);
        newBytes = ms.ToArray();
      }

      KeyedValues oldData;
      using (var ms = new MemoryStream(Bytes))
      {
        oldData = IO.ReadStorableFromStream<KeyedValues>(ms);
      }

      // Only keys matching Pattern are transferred. The default "*" transfers all keys.
      obj.CustomValues.Transfer(oldData, Pattern);
      Bytes = newBytes;
    }

    protected override void PerformRedoInternalT(Document doc, IDocumentObject obj)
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
