/*
 * Records one document object being replaced by another that shares its instance id, keeping a
 * serialized byte copy of each. Undo rebuilds the removed object and redo rebuilds the added one.
 * Both go through Swap, which removes whatever object currently has the id and adds the freshly
 * deserialized copy. Each step therefore inserts a new instance, not an object passed to the
 * constructor.
 */
using System;
using GrasshopperIO.DataBase;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using GrasshopperIO;

namespace Grasshopper2.Undo.Actions
{
  [IoId("00000000-56e1-4b3c-9f6a-8c07d24a91b5")]
  [UiName("Replace Object")]
  public sealed class ReplaceObjectAction : Action
  {
    public ReplaceObjectAction(IDocumentObject removed, IDocumentObject added)
      : base(Effects.InvalidateLayout | Effects.InvalidateDisplay | Effects.InvalidateSolution)
    {
      if (removed == null)
      {
        throw new ArgumentNullException(nameof(removed));
      }

      if (added == null)
      {
        throw new ArgumentNullException(nameof(added));
      }

      // A single id must identify both objects, because Swap removes by InstanceId before adding
      // either copy.
      if (removed.InstanceId != added.InstanceId)
      {
        throw new ArgumentException(
          "Object replacement requires both objects to share an instance id.");
      }

      InstanceId = removed.InstanceId;
      RemovedData = IO.WriteNodeToByteArray(GrasshopperIO.DataBase.Node.Create(Name.Empty, removed));
      AddedData = IO.WriteNodeToByteArray(GrasshopperIO.DataBase.Node.Create(Name.Empty, added));
    }

    public ReplaceObjectAction(IReader reader)
      : base(reader)
    {
      InstanceId = reader.Guid128("InstanceId");
      RemovedData = reader.Integer8Array("RemovedData");
      AddedData = reader.Integer8Array("AddedData");
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.Guid128("InstanceId", InstanceId);
      writer.Integer8Array("RemovedData", RemovedData);
      writer.Integer8Array("AddedData", AddedData);
    }

    public Guid InstanceId { get; }
    private byte[] RemovedData { get; }
    private byte[] AddedData { get; }

    protected override void PerformUndoInternal(Document doc)
    {
      Swap(doc, RemovedData);
    }
    protected override void PerformRedoInternal(Document doc)
    {
      Swap(doc, AddedData);
    }
    private void Swap(Document doc, byte[] data)
    {
      var result = IO.ReadNodeFromByteArray(data);
      // The node was written under the empty name and is read back from it. If the node yields no
      // document object, the step throws before the document is changed.
      var obj = result.Storable<IDocumentObject>(Name.Empty) ??
                throw UndoException.MissingObject;

      doc.Objects.Remove(InstanceId);
      doc.Objects.Add(obj);
    }
  }
}
