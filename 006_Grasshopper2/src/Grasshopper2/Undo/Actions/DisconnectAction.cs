using GrasshopperIO;

using Grasshopper2.UI;

namespace Grasshopper2.Undo.Actions
{
  /// <summary>
  /// Disconnects a <see cref="Doc.Wire"/> from a <see cref="Parameters.IParameter"/> source and another <see cref="Parameters.IParameter"/> target.
  /// </summary>
  [IoId("00000000-e360-43cb-a65e-64660dbc47f6"), UiName("Disconnect Wire")]
  public sealed class DisconnectAction : Action
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="DisconnectAction"/> class.
    /// </summary>
    /// <param name="doc">The <see cref="Doc.Document"/> containing the <paramref name="source"/> and <paramref name="target"/> that have been connected.</param>
    /// <param name="source"><inheritdoc cref="Source" path="/summary" /></param>
    /// <param name="target"><inheritdoc cref="Target" path="/summary" /></param>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="doc"/> is <c>null</c>.
    /// <paramref name="source"/> is <c>null</c>.
    /// <paramref name="target"/> is <c>null</c>.
    /// </exception>
    public DisconnectAction(Doc.Document doc, System.Guid source, System.Guid target)
      : this(doc.Objects.FindParameter(source), doc.Objects.FindParameter(target))
    { }

    /// <summary>
    /// Initializes a new instance of the <see cref="DisconnectAction"/> class.
    /// </summary>
    /// <param name="source"><inheritdoc cref="Source" path="/summary" /></param>
    /// <param name="target"><inheritdoc cref="Target" path="/summary" /></param>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="source"/> is <c>null</c>.
    /// <paramref name="target"/> is <c>null</c>.
    /// </exception>
    /// <exception cref="InvalidOperationException">
    /// No wire exists between <paramref name="source"/> and <paramref name="target"/>.
    /// </exception>
    public DisconnectAction(Parameters.IParameter source, Parameters.IParameter target)
      : base(Effects.InvalidateLayout | Effects.InvalidateSolution)
    {
      // The wire must still exist when the action is built, so record it before disconnecting.
      if (Doc.WireData.TryCreate(source, target, out var wire))
        Wire = wire;
      else
        throw new InvalidOperationException("No wire exists between source and target.");
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DisconnectAction"/> class.
    /// </summary>
    /// <param name="reader"><inheritdoc cref="Read(IReader)" path="/param[@name='reader']"/></param>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="reader"/> is <c>null</c>.
    /// </exception>
    /// <exception cref="FormatException">
    /// <paramref name="reader"/> does not represent a valid <see cref="DisconnectAction"/>.
    /// </exception>
    public DisconnectAction(IReader reader)
      : base(reader)
    {
      // Only wire data is read back; both ends are resolved in the document when undo or redo
      // runs.
      Wire = reader.Storable<Doc.WireData>("Wire");
    }

    /// <inheritdoc />
    public override void Store(IWriter writer)
    {
      // Writes the base fields first, then the wire, matching the reading constructor.
      base.Store(writer);
      writer.Storable("Wire", Wire);
    }

    /// <summary>
    /// Gets the <see cref="Doc.WireData"/> with the source and target parameters of the disconnect action.
    /// </summary>
    public Doc.WireData Wire { get; }

    /// <inheritdoc />
    protected override void PerformUndoInternal(Doc.Document doc) =>
      Wire.TryConnect(doc, null);

    /// <inheritdoc />
    protected override void PerformRedoInternal(Doc.Document doc) =>
      Wire.TryDisconnect(doc, null);
  }
}
