using System;
using Eto.Drawing;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.Parameters;
using Grasshopper.UI.Icon;
using GrasshopperIO;
using GrasshopperIO.Serialization;
using Rhino.NodeInCode;

namespace Grasshopper.Undo.Actions
{
  /// <summary>
  /// Represents a <see cref="UndoAction"/> for the disconnection of a wire between two <see cref="IParameter"/> instances.
  /// </summary>
  [IoId("00000000-E360-43CB-A65E-64660DBC47F6")]
  public sealed class DisconnectAction : Action
  {
    static readonly IIcon _icon = AbstractIcon.FromResource(typeof(DisconnectAction));

    /// <summary>
    /// Creates an action that disconnects two objects from each other through the use of a wire.
    /// Note that this action maintains an immutable record of which objects are disconnected from one another.
    /// If later a new wire is attached between the pair, this action will become irrelevant without removing it.
    /// </summary>
    public DisconnectAction(Document doc, Guid source, Guid target) : this(doc.Objects.FindParameter(source), doc.Objects.FindParameter(target)) { }

    /// <summary>
    /// The wire must exist at construction time, so create this action before disconnecting.
    /// </summary>
    public DisconnectAction(IParameter source, IParameter target) : base(Effects.InvalidateDisplay | Effects.InvalidateSolution)
    {
      if (WireData.TryCreate(source, target, out var wire))
        Wire = wire;
      else
        throw new InvalidOperationException("No wire exists between source and target.");
    }

    public DisconnectAction(IReader reader) : base(reader)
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
    /// This mirrors ConnectAction: undo reconnects the recorded wire and redo removes it.
    /// </summary>
    protected override void PerformUndoInternal(Document doc)
    {
      Wire.TryConnect(doc);
    }

    protected override void PerformRedoInternal(Document doc)
    {
      Wire.TryDisconnect(doc);
    }
  }
}
