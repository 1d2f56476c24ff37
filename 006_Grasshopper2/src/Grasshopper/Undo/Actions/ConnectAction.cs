using System;
using Eto.Drawing;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.Parameters;
using Grasshopper.UI.Icon;
using GrasshopperIO;
using GrasshopperIO.DataBase;
using GrasshopperIO.Serialization;
using Rhino.NodeInCode;

namespace Grasshopper.Undo.Actions
{
  /// <summary>
  /// Represents a <see cref="UndoAction"/> for a wire connection between two <see cref="IParameter"/> instances.
  /// </summary>
  [IoId("00000000-9517-448D-83FA-CEC4031086DD")]
  public sealed class ConnectAction : Action
  {
    /// <summary>
    /// The icon is loaded once per type and shared by all instances.
    /// </summary>
    static readonly IIcon _icon = AbstractIcon.FromResource(typeof(ConnectAction));

    /// <summary>
    /// Creates an action that connects two objects together with a wire.
    /// Note that this action maintains an immutable record of all recipients
    /// in the source parameter, meaning that if new wires are attached (or removed)
    /// the action will subsequently remove (re-add) connections to (from) objects
    /// that did not initially receive (lose) the connection.
    /// </summary>
    public ConnectAction(Document doc, Guid source, Guid target) : this(doc.Objects.FindParameter(source), doc.Objects.FindParameter(target)) { }

    /// <summary>
    /// The wire must already exist when this is constructed; otherwise the constructor throws.
    /// Create the action after connecting.
    /// </summary>
    public ConnectAction(IParameter source, IParameter target) : base(Effects.InvalidateDisplay | Effects.InvalidateSolution)
    {
      if (WireData.TryCreate(source, target, out var wire))
        Wire = wire;
      else
        throw new InvalidOperationException("No wire exists between source and target.");
    }

    public ConnectAction(IReader reader) : base(reader)
    {
      Wire = reader.Storable<WireData>(nameof(Wire));
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.Storable(nameof(Wire), Wire);
    }

    public override IIcon Icon => _icon;

    public WireData Wire
    {
      get;
    }

    /// <summary>
    /// Undo removes the recorded wire and redo re-adds it.
    /// </summary>
    protected override void PerformUndoInternal(Document doc)
    {
      Wire.TryDisconnect(doc);
    }
    protected override void PerformRedoInternal(Document doc)
    {
      Wire.TryConnect(doc);
    }
  }
}
