/*
 * Records an object being added by keeping its instance id and a serialized byte copy of the
 * object. Undo removes the object by id, and redo rebuilds it from the bytes and adds it back. The
 * type is marked obsolete in favour of CreateObjectAction.
 */
using System;
using GrasshopperIO.DataBase;
using Grasshopper2.Doc;
using Grasshopper2.Framework;
using Grasshopper2.Extensions;

using GrasshopperIO;

namespace Grasshopper2.Undo.Actions
{
  [IoId("00000000-fba7-448a-9435-b8f617f940f7")]
  [Obsolete("Use the 'CreateObjectAction' type instead.")]
  public sealed class PlaceObjectAction : Action
  {
    public PlaceObjectAction(IDocumentObject obj)
      : base(Effects.ExpireSolution)
    {
      InstanceId = obj.InstanceId;

      var node = GrasshopperIO.DataBase.Node.Create(Name.Empty, obj);

      ByteData = IO.WriteNodeToByteArray(node);
    }

    public PlaceObjectAction(IReader reader)
      : base(reader)
    {
      InstanceId = reader.Guid128("InstanceId");
      ByteData = reader.Integer8Array("ByteData");
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.Guid128("InstanceId", InstanceId);
      writer.Integer8Array("ByteData", ByteData);
    }

    private byte[] ByteData { get; }
    private Guid InstanceId { get; }

    protected override void PerformUndoInternal(Document doc)
    {
      doc.Objects.Remove(InstanceId);
    }

    protected override void PerformRedoInternal(Document doc)
    {
      if (ByteData == null)
      {
        throw UndoException.MissingRedoData;
      }

      var result = IO.ReadNodeFromByteArray(ByteData);
      // If the bytes yield no document object, a proxy found by the same instance id is asked to
      // emit one; if both fail, redo throws MissingObject.
      var obj = result.Storable<IDocumentObject>(Name.Empty) ??
                ObjectProxies.FindById(InstanceId).Emit() ??
                throw UndoException.MissingObject;

      // Forces the rebuilt object onto the recorded id so that a later undo removes exactly this
      // object.
      obj.InstanceId = InstanceId;
      doc.Objects.Add(obj);
    }
  }
}
