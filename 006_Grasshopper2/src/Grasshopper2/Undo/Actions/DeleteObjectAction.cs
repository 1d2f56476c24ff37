using System.Collections.Generic;

using GrasshopperIO;
using GrasshopperIO.DataBase;

using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.UI;

namespace Grasshopper2.Undo.Actions
{
  /// <summary>
  /// Represents the deletion of an <see cref="IDocumentObject"/> from a <see cref="Doc.Document"/>.
  /// </summary>
  [GrasshopperIO.IoId("00000000-3473-4c8e-b442-a5cab8c0d1df"), UiName("Delete Object")]
  public sealed class DeleteObjectAction : Action
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="DeleteObjectAction"/> class.
    /// </summary>
    /// <param name="obj">The document object that has been removed.</param>
    /// <exception cref="ArgumentNullException"><paramref name="obj"/> is <c>null</c>.</exception>
    public DeleteObjectAction(IDocumentObject obj)
      : base(Effects.InvalidateLayout | Effects.InvalidateDisplay | Effects.InvalidateSolution)
    {
      // The object must be in a document because its wires are found through that document.
      var doc = obj.Document ?? throw UndoException.NoDocument;
      InstanceId = obj.InstanceId;

      // The snapshot is taken at construction, so the action must be built before the object is
      // removed.
      var n = GrasshopperIO.DataBase.Node.Create(Name.Empty, obj);
      ByteData = IO.WriteNodeToByteArray(n);
      ObjectId = IO.GetIoId(obj.GetType(), false);

      // Each wire in the whole family, inputs and outputs, is kept as its own disconnect so undo
      // can rejoin it.
      var wires = new List<Action>();
      foreach (var o in obj.EntireFamily)
        if (o is IParameter p)
        {
          foreach (var i in p.Inputs.Forwards)
            if (doc.Objects.Find(i) is IParameter s)
              wires.Add(new DisconnectAction(s, p));
          foreach (var i in p.Outputs.Forwards)
            if (doc.Objects.Find(i) is IParameter t)
              wires.Add(new DisconnectAction(p, t));
        }

      Wires = wires.ToArray();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DeleteObjectAction"/> class.
    /// </summary>
    /// <param name="reader"><inheritdoc cref="Read(IReader)" path="/param[@name='reader']"/></param>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="reader"/> is <c>null</c>.
    /// </exception>
    /// <exception cref="FormatException">
    /// <paramref name="reader"/> does not represent a valid <see cref="DeleteObjectAction"/>.
    /// </exception>
    public DeleteObjectAction(IReader reader)
      : base(reader)
    {
      ByteData = reader.Integer8Array("ByteData");
      ObjectId = reader.Guid128("ObjectId");
      InstanceId = reader.Guid128("InstanceId");
      // Older records may hold no wires, so a missing array reads as empty and never null.
      Wires = reader.StorableArray<Action>("Wires") ?? new Action[0];
    }

    /// <inheritdoc />
    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.Integer8Array("ByteData", ByteData);
      writer.Guid128("ObjectId", ObjectId);
      writer.Guid128("InstanceId", InstanceId);

      // An empty wire list is not written, which the reading constructor matches by defaulting to
      // empty.
      if (Wires.Length > 0)
        writer.StorableArray("Wires", Wires);
    }

    byte[] ByteData { get; }

    /// <summary>
    /// Gets the name of the document object type. 
    /// This can be used to find the document object in the <see cref="Domain"/> as a <see cref="Framework.ObjectProxy"/>.
    /// </summary>
    public Guid ObjectId { get; }

    /// <summary>
    /// Gets the instance of the document object.
    /// </summary>
    public Guid InstanceId { get; }

    Action[] Wires { get; }

    /// <inheritdoc />
    /// <exception cref="UndoException">The document object can not be restored.</exception>
    protected override void PerformUndoInternal(Doc.Document doc)
    {
      var b = IO.ReadNodeFromByteArray(ByteData);
      var o = b.Storable<IDocumentObject>(Name.Empty);
      if (o is null)
        throw UndoException.MissingObject;
      // The object is added back before its wires, because reconnecting needs both ends in the
      // document.
      doc.Objects.Add(o);
      foreach (var w in Wires)
      {
        // Each disconnect is undone, that is reconnected, through the full prepare and perform
        // path.
        w.PrepareUndo(doc);
        w.PerformUndo(doc);
      }
    }

    /// <inheritdoc />
    protected override void PerformRedoInternal(Doc.Document doc) =>
      doc.Objects.Remove(InstanceId);
  }
}
