using GrasshopperIO;

using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.UI;

namespace Grasshopper2.Undo.Actions
{
  /// <summary>
  /// Represents an update of the <see cref="AbstractParameter.ExpressionEnabled"/> state of an <see cref="AbstractParameter"/>.
  /// </summary>
  [GrasshopperIO.IoId("00000000-9219-49b6-b34e-b53438120f46"), UiName("Expression State")]
  public sealed class ExpressionEnabledAction : ObjectAction
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ExpressionEnabledAction"/> class.
    /// </summary>
    /// <param name="param">The parameter affected by the change.</param>
    /// <exception cref="ArgumentNullException"><paramref name="param"/> is <c>null</c>.</exception>
    public ExpressionEnabledAction(AbstractParameter param)
      : base(param.InstanceId, Effects.ExpireSolution)
    {
      // The state from before the change is recorded, so the action must be built before the flag
      // changes.
      Enabled = param.ExpressionEnabled;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ExpressionEnabledAction"/> class.
    /// </summary>
    /// <param name="reader"><inheritdoc cref="Read(IReader)" path="/param[@name='reader']"/></param>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="reader"/> is <c>null</c>.
    /// </exception>
    /// <exception cref="FormatException">
    /// <paramref name="reader"/> does not represent a valid <see cref="ExpressionEnabledAction"/>.
    /// </exception>
    public ExpressionEnabledAction(GrasshopperIO.IReader reader)
      : base(reader)
    {
      Enabled = reader.Boolean("Enabled");
    }

    /// <inheritdoc />
    public override void Store(GrasshopperIO.IWriter writer)
    {
      base.Store(writer);
      writer.Boolean("Enabled", Enabled);
    }

    /// <summary>
    /// Gets the original <see cref="AbstractParameter.ExpressionEnabled"/> of the <see cref="AbstractParameter"/>.
    /// </summary>
    public bool Enabled { get; private set; }

    /// <inheritdoc />
    protected override void PerformUndoInternal(Document doc, IDocumentObject obj)
    {
      // Objects that are not AbstractParameter are passed over with no change and no error.
      if (obj is AbstractParameter param)
        (Enabled, param.ExpressionEnabled) = (param.ExpressionEnabled, Enabled);
    }

    /// <inheritdoc />
    protected override void PerformRedoInternal(Document doc, IDocumentObject obj) =>
      PerformUndoInternal(doc, obj);

    /// <inheritdoc />
    public override bool Extends(Action action) =>
      action is ExpressionEnabledAction other && Id == other.Id;
  }
}
