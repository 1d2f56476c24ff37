using GrasshopperIO;

using Grasshopper2.UI;

namespace Grasshopper2.Undo.Actions
{
  /// <summary>
  /// Connects a <see cref="Doc.Wire"/> from a <see cref="Parameters.IParameter"/> source to another <see cref="Parameters.IParameter"/> target.
  /// </summary>
  [IoId("00000000-9517-448d-83fa-cec4031086dd"), UiName("Connect Wire")]
  public sealed class ConnectAction : Action
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ConnectAction"/> class.
    /// </summary>
    /// <param name="doc">The <see cref="Doc.Document"/> containing the <paramref name="source"/> and <paramref name="target"/> that have been connected.</param>
    /// <param name="source"><inheritdoc cref="Source" path="/summary" /></param>
    /// <param name="target"><inheritdoc cref="Target" path="/summary" /></param>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="doc"/> is <c>null</c>.
    /// <paramref name="source"/> is <c>null</c>.
    /// <paramref name="target"/> is <c>null</c>.
    /// </exception>
    public ConnectAction(Doc.Document doc, System.Guid source, System.Guid target)
      : this(doc.Objects.FindParameter(source), doc.Objects.FindParameter(target))
    { }

    /// <summary>
    /// Initializes a new instance of the <see cref="ConnectAction"/> class.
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
    public ConnectAction(Parameters.IParameter source, Parameters.IParameter target)
      : base(Effects.InvalidateLayout | Effects.InvalidateSolution)
    {
      // The wire is captured when the action is built, so source and target must already be
      // connected.
      if (Doc.WireData.TryCreate(source, target, out var wire))
        Wire = wire;
      else
        throw new InvalidOperationException("No wire exists between source and target.");
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ConnectAction"/> class.
    /// </summary>
    /// <param name="reader"><inheritdoc cref="Read(IReader)" path="/param[@name='reader']"/></param>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="reader"/> is <c>null</c>.
    /// </exception>
    /// <exception cref="FormatException">
    /// <paramref name="reader"/> does not represent a valid <see cref="ConnectAction"/>.
    /// </exception>
    public ConnectAction(IReader reader)
      : base(reader)
    {
      // A stored action keeps only the wire data; the parameters are looked up in the document
      // when undo or redo runs.
      Wire = reader.Storable<Doc.WireData>("Wire");
    }

    /// <inheritdoc />
    public override void Store(IWriter writer)
    {
      // Base fields are written first, ahead of the wire, in the same order the reading
      // constructor uses.
      base.Store(writer);
      writer.Storable("Wire", Wire);
    }

    /// <summary>
    /// Gets the <see cref="Doc.WireData"/> with the source and target parameters of the connect action.
    /// </summary>
    public Doc.WireData Wire { get; }

    /// <inheritdoc />
    protected override void PerformUndoInternal(Doc.Document doc) =>
     Wire.TryDisconnect(doc, null);

    /// <inheritdoc />
    protected override void PerformRedoInternal(Doc.Document doc) =>
      Wire.TryConnect(doc, null);
  }
}
