using Eto.Drawing;
using GrasshopperIO;
using GrasshopperIO.DataBase;

using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Framework;
using Grasshopper2.UI;

namespace Grasshopper2.Undo.Actions
{
  /// <summary>
  /// Represents the creation of an <see cref="IDocumentObject"/> in a <see cref="Doc.Document"/>.
  /// </summary>
  [IoId("00000000-b880-4a08-910c-87eb418f6af0"), UiName("Create Object")]
  public sealed class CreateObjectAction : Action
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="CreateObjectAction"/> class.
    /// </summary>
    /// <param name="obj">The document object that has been created.</param>
    /// <exception cref="ArgumentNullException"><paramref name="obj"/> is <c>null</c>.</exception>
    public CreateObjectAction(IDocumentObject obj)
      : base(Effects.InvalidateLayout | Effects.InvalidateDisplay | Effects.InvalidateSolution)
    {
      // The center of the bounds is recorded so a rebuilt object lands where the original was.
      Location = obj.Attributes.Bounds.Center;
      // The type id lets redo emit a fresh instance through the proxies when no saved state is
      // held.
      ObjectId = IO.GetIoId(obj.GetType(), false);
      InstanceId = obj.InstanceId;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CreateObjectAction"/> class.
    /// </summary>
    /// <param name="objectId">The type id of the document object that has been created.</param>
    /// <param name="instanceId">The instance id of the document object that has been created.</param>
    /// <param name="location">The location of the document object that has been created.</param>
    public CreateObjectAction(Guid objectId, Guid instanceId, PointF location)
      : base(Effects.InvalidateLayout | Effects.InvalidateDisplay | Effects.InvalidateSolution)
    {
      Location = location;
      ObjectId = objectId;
      InstanceId = instanceId;
    }

    /// <summary>
    /// Writes the contents of the <see cref="CreateObjectAction"/> class.
    /// </summary>
    /// <param name="writer"><inheritdoc cref="Write(IWriter)" path="/param[@name='writer']"/></param>
    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.Guid128("ObjectId", ObjectId);
      writer.Guid128("InstanceId", InstanceId);
      writer.EtoPointF("Location", Location);

      // ByteData is set only after an undo and cleared by redo, so it is stored only while the
      // action is undone.
      if (ByteData != null)
        writer.Integer8Array("ByteData", ByteData);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CreateObjectAction"/> class.
    /// </summary>
    /// <param name="reader">The <see cref="CreateObjectAction"/> reader.</param>
    public CreateObjectAction(IReader reader)
      : base(reader)
    {
      ObjectId = reader.Guid128("ObjectId");
      InstanceId = reader.Guid128("InstanceId");
      Location = reader.EtoPointF("Location");
      // The item may be missing when ByteData was not written; the redo path handles null and
      // empty alike.
      ByteData = reader.Integer8Array("ByteData");
    }

    /// <summary>
    /// Gets the name of the document object type. 
    /// This can be used to find the document object in the <see cref="Domain"/> as a <see cref="Framework.ObjectProxy"/>.
    /// </summary>
    public Guid ObjectId { get; }

    /// <summary>
    /// Gets the instance of the document object.
    /// </summary>
    public Guid InstanceId { get; }

    byte[] ByteData { get; set; }

    /// <summary>
    /// Gets the location of the document object in the <see cref="Doc.Document"/> defined user interface.
    /// </summary>
    public PointF Location { get; }

    /// <inheritdoc />
    protected override void PerformUndoInternal(Doc.Document doc)
    {
      // The full object state is saved before removal so redo brings back its settings and not a
      // default object.
      var obj = doc.Objects.Find(InstanceId);
      if (obj is not null)
      {
        var n = GrasshopperIO.DataBase.Node.Create(Name.Empty, obj);
        ByteData = IO.WriteNodeToByteArray(n);
      }
      // Removal runs even when the object was not found, and ByteData is then left as it was.
      doc.Objects.Remove(InstanceId);
    }

    /// <inheritdoc />
    /// <exception cref="UndoException">The document object can not be created.</exception>
    protected override void PerformRedoInternal(Doc.Document doc)
    {
      // With no saved state, a default object of the recorded type is placed at Location.
      if (ByteData.IsNullOrEmpty())
      {
        var obj = ObjectProxies.FindById(ObjectId).Emit(null);
        if (obj is null)
          throw UndoException.MissingObject;
        obj.InstanceId = InstanceId;
        doc.Objects.Add(obj, Location);
      }
      else
      {
        // Saved state comes first; if it cannot be read, a default object of the type is used
        // instead.
        var obj =
          IO.ReadNodeFromByteArray(ByteData).Storable<IDocumentObject>(Name.Empty)
          ?? ObjectProxies.FindById(ObjectId).Emit(null);
        if (obj is null)
          throw UndoException.MissingObject;
        // The instance id is set again on both paths so later actions that refer to this id still
        // find the object.
        obj.InstanceId = InstanceId;
        doc.Objects.Add(obj);
      }
      // Clearing the bytes leaves the stored action light until the next undo saves a new
      // snapshot.
      ByteData = null;
    }
  }
}
