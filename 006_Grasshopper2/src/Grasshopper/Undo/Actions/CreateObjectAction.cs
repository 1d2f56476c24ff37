using System;
using Eto.Drawing;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.Framework;
using Grasshopper.UI.Icon;
using GrasshopperIO;
using GrasshopperIO.DataBase;
using GrasshopperIO.Serialization;
using Rhino;

namespace Grasshopper.Undo.Actions
{
  /// <summary>
  /// Represents a <see cref="UndoAction"/> for the creation of an <see cref="IDocumentObject"/>.
  /// </summary>
  [IoId("00000000-B880-4A08-910C-87EB418F6AF0")]
  public sealed class CreateObjectAction : Action
  {
    static readonly IIcon _icon = AbstractIcon.FromResource(typeof(CreateObjectAction));

    /// <summary>
    /// Creates an action that during undo will remove an instance of the given document object from its document.
    /// This undo action should not be used to indicate the creation of a document object, instead use the
    /// <see cref="CreateObjectAction(Guid, Guid, PointF)"/> constructor, possibly in-conjunction with the
    /// <see cref="ProxyServices.CreateObjectAction(IDocumentObject)"/> factory method.
    /// Once this action has been used to remove an object its storage will have changed to the one defined
    /// in the undo record. Any attempt to reuse this action to add a new object will likely result in an <see cref="UndoException.MissingObject"/> getting thrown.
    /// </summary>
    public CreateObjectAction(IDocumentObject obj) : base(Effects.InvalidateDisplay | Effects.InvalidatePreview | Effects.InvalidateSolution)
    {
      // The object is placed back at the centre of its bounds when re-created.
      Location = obj.Attributes.Bounds.Center;
      ObjectId = IO.GetIdentifier(obj.GetType());
      InstanceId = obj.InstanceId;
    }

    /// <summary>
    /// Creates an action that during undo will add an instance of a document object to its document.
    /// The document object instance will be loaded from plugin storage, so the plugin providing the object must be loaded by both documents.
    /// </summary>
    public CreateObjectAction(Guid objectId, Guid instanceId, PointF location) : base(Effects.InvalidateDisplay | Effects.InvalidatePreview | Effects.InvalidateSolution)
    {
      Location = location;
      ObjectId = objectId;
      InstanceId = instanceId;
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.Guid128(nameof(ObjectId), ObjectId);
      writer.Guid128(nameof(InstanceId), InstanceId);
      writer.EtoPointF(nameof(Location), Location);
      // ByteData is written only while a serialized snapshot is held.
      if (ByteData != null)
        writer.Integer8Array(nameof(ByteData), ByteData);
    }
    public CreateObjectAction(IReader reader) : base(reader)
    {
      ObjectId = reader.Guid128(nameof(ObjectId));
      InstanceId = reader.Guid128(nameof(InstanceId));
      Location = reader.EtoPointF(nameof(Location));
      ByteData = reader.Integer8Array(nameof(ByteData));
    }

    public override IIcon Icon => _icon;

    public Guid ObjectId
    {
      get;
    }

    public Guid InstanceId
    {
      get;
    }

    byte[] ByteData
    {
      get;
      set;
    }

    public PointF Location
    {
      get;
    }

    /// <summary>
    /// The instance is captured before undo removes it, so that redo can restore its configuration
    /// and not a default instance. An existing snapshot is kept.
    /// </summary>
    protected override void PrepareUndoInternal(Document doc)
    {
      // Serialize the object instance if Redo is about to be invoked.
      if (ByteData == null)
      {
        var instance = doc.Objects.Find(InstanceId);
        if (instance != null)
        {
          var node = GrasshopperIO.DataBase.Node.Create(Name.Empty, instance);
          ByteData = IO.WriteNodeToByteArray(node);
        }
      }
    }

    protected override void PerformUndoInternal(Document doc)
    {
      doc.Objects.Remove(InstanceId);
    }

    protected override void PerformRedoInternal(Document doc)
    {
      if (ByteData.IsNullOrEmpty())
      {
        var objectInstance = ObjectProxies.FindById(ObjectId).Emit() ?? throw UndoException.MissingObject;
        doc.Objects.Add(objectInstance, Location);
      }
      else
      {
        // When the snapshot yields no object, a fresh instance is emitted from the proxy instead.
        var objectInstance = IO.ReadNodeFromByteArray(ByteData).Storable<IDocumentObject>(Name.Empty) ?? ObjectProxies.FindById(ObjectId).Emit();
        if (objectInstance == null)
          throw UndoException.MissingObject;
        // The original InstanceId is restored so that other actions referring to it still find the
        // object.
        objectInstance.InstanceId = InstanceId;
        doc.Objects.Add(objectInstance, Location);
      }
      // The snapshot is dropped after redo, so the next undo serializes the object's state at that
      // time.
      ByteData = null;
    }
  }
}
