using System;
using System.Linq;
using System.Collections.Generic;

using GrasshopperIO;
using GrasshopperIO.DataBase;

using Rhino.Geometry;
using Rhino.Display;

using Grasshopper;
using Grasshopper.Doc;
using Grasshopper.Framework;
using Grasshopper.UI;
using Grasshopper.UI.Icon;

namespace Grasshopper.Undo.Actions
{
  /// <summary>
  /// Represents an undoable action that places a new object
  /// into an existing document.
  /// </summary>
  [Obsolete("Use the 'CreateObjectAction' type instead.")]
  [IoId("00000000-fba7-448a-9435-b8f617f940f7")]
  public sealed class PlaceObjectAction : Action
  {
    #region Icons
    private static readonly IIcon _icon = AbstractIcon.FromResource(
      typeof(CreateObjectAction));

    public override IIcon Icon => _icon;
    #endregion

    #region Construction
    /// <summary>
    /// Constructs a new undo action form an existing document object.
    /// </summary>
    /// <param name="obj">An object to use for construction.</param>
    public PlaceObjectAction(IDocumentObject obj)
      : base(Effects.ExpireSolution)
    {
      InstanceId = obj.InstanceId;
      var node = Node.Create(
        GrasshopperIO.Name.Empty, (IStorable)obj);
      ByteData = IO.WriteNodeToByteArray((IWriter)node);
    }
    /// <summary>
    /// Constructs an existing action from an IO reader.
    /// </summary>
    /// <param name="reader">Undo reader</param>
    public PlaceObjectAction(IReader reader) : base(reader)
    {
      InstanceId = reader.Guid128("InstanceId");
      ByteData = reader.Integer8Array("ByteData");
    }
    #endregion
    #region Serialization
    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.Guid128("InstanceId", InstanceId);
      writer.Integer8Array("ByteData", ByteData);
    }
    #endregion

    #region Members
    private byte[] ByteData { get; }
    private Guid InstanceId { get; }
    #endregion
    #region Undo implementation
    /// <summary>
    /// Undos the action on a document.
    /// </summary>
    /// <param name="doc">Target document.</param>
    protected override void PerformUndoInternal(Document doc)
    {
      doc.Objects.Remove(InstanceId);
    }
    protected override void PerformRedoInternal(Document doc)
    {
      // Rebuilds the object from the snapshot; when that yields nothing a proxy found by id is
      // tried, and if both fail an exception is thrown.
      var node = IO.ReadNodeFromByteArray(
        ByteData ?? throw UndoException.MissingRedoData);
      var obj = node.Storable<IDocumentObject>(GrasshopperIO.Name.Empty)
        ?? ObjectProxies.FindById(InstanceId).Emit(null)
        ?? throw UndoException.MissingObject;
      // Forces the original instance id so that other actions referring to this id still find the
      // object.
      obj.InstanceId = InstanceId;
      doc.Objects.Add(obj);
    }
    #endregion
  }
}
