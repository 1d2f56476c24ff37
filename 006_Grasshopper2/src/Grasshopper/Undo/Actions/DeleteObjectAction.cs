using System;
using System.Collections.Generic;
using Eto.Drawing;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.Framework;
using Grasshopper.Parameters;
using Grasshopper.UI.Icon;
using GrasshopperIO;
using GrasshopperIO.DataBase;
using GrasshopperIO.Serialization;

namespace Grasshopper.Undo.Actions
{
  /// <summary>
  /// Represents a <see cref="UndoAction"/> for the removal of an <see cref="IDocumentObject"/>.
  /// </summary>
  [IoId("00000000-3473-4C8E-B442-A5CAB8C0D1DF")]
  public sealed class DeleteObjectAction : Action
  {
    static readonly IIcon _icon = AbstractIcon.FromResource(typeof(DeleteObjectAction));

    /// <summary>
    /// Creates an action that upon undo or redo, restores or removes the indicated object to the active document.
    /// Upon construction of the action the object is serialized so that the object its current (non-default) configuration
    /// can be restored when the deletion is undone.
    /// This factory method will also cache all wires associated with the document objects family (if any) and create <see cref="DisconnectAction"/>s
    /// for each of these wires. The construction of multiple actions helps accomplish two goals:
    /// 1.  There is no unique storage identifier for each <see cref="Action"/>, however the object its identifier can be re-used
    ///     to identify and locate all wires that were stored within an object. So by creating actions for all wires, they can be
    ///     restored when this object is undone.
    /// 2.  This system is in-line with the <see cref="Document.Replace(IDocumentObject, GrasshopperIO.IStorable)"/> (where during any
    ///     structural document changing action a new object is used to replace an existing one) since all relevant wire disconnections
    ///     in the future will have specific undo actions and will not be lost if the system reverts to 'replace' mode.
    /// </summary>
    public DeleteObjectAction(IDocumentObject obj) : base(Effects.InvalidateDisplay | Effects.InvalidatePreview | Effects.InvalidateSolution)
    {
      // The object must belong to a document. Its wires are looked up there.
      var doc = obj.Document ?? throw UndoException.NoDocument;
      InstanceId = obj.InstanceId;
      var node = GrasshopperIO.DataBase.Node.Create(Name.Empty, obj);
      ByteData = IO.WriteNodeToByteArray(node);
      ObjectId = IO.GetIdentifier(obj.GetType());

      var wires = new List<Action>();
      // Wires are collected for every family member in both directions. Endpoints that are not
      // parameters in the document are skipped.
      foreach (var instance in obj.EntireFamily)
      {
        if (instance is IParameter parameter)
        {
          foreach (var source in parameter.Inputs.Forwards)
          {
            var sourceParameter = doc.Objects.Find(source) as IParameter;
            if (sourceParameter != null)
              wires.Add(new DisconnectAction(sourceParameter, parameter));
          }
          foreach (var target in parameter.Outputs.Forwards)
          {
            var targetParameter = doc.Objects.Find(target) as IParameter;
            if (targetParameter != null)
              wires.Add(new DisconnectAction(parameter, targetParameter));
          }
        }
      }
      Wires = wires.ToArray();
    }

    public DeleteObjectAction(IReader reader) : base(reader)
    {
      ByteData = reader.Integer8Array(nameof(ByteData));
      ObjectId = reader.Guid128(nameof(ObjectId));
      InstanceId = reader.Guid128(nameof(InstanceId));
      // A missing Wires entry reads as an empty array. This matches Store, which omits an empty
      // array.
      Wires = reader.StorableArray<Action>(nameof(Wires)) ?? new Action[0];
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.Integer8Array(nameof(ByteData), ByteData);
      writer.Guid128(nameof(ObjectId), ObjectId);
      writer.Guid128(nameof(InstanceId), InstanceId);
      if (Wires.Length > 0)
        writer.StorableArray(nameof(Wires), Wires);
    }

		public override IIcon Icon => _icon;

    byte[] ByteData
    {
      get;
    }

    public Guid ObjectId
    {
      get;
    }

    public Guid InstanceId
    {
      get;
    }

    Action[] Wires
    {
      get;
    }

    /// <summary>
    /// The object is added before its wires, because reconnecting needs both endpoints in the
    /// document. Undoing a DisconnectAction reconnects the wire.
    /// </summary>
    protected override void PerformUndoInternal(Document doc)
    {
      var obj = IO.ReadNodeFromByteArray(ByteData).Storable<IDocumentObject>(Name.Empty) ?? throw UndoException.MissingObject;
      doc.Objects.Add(obj);
      foreach (var wire in Wires)
      {
        wire.PrepareUndo(doc);
        wire.PerformUndo(doc);
      }
    }

    protected override void PerformRedoInternal(Document doc)
    {
      // Only the object is removed here. The wires are not disconnected through their actions.
      doc.Objects.Remove(InstanceId);
    }
  }
}
