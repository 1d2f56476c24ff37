using GrasshopperIO;

using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.UI;

namespace Grasshopper2.Undo.Actions
{
  /// <summary>
  /// Represents an update of the <see cref="AbstractParameter.ExpressionText"/> state of an <see cref="AbstractParameter"/>.
  /// </summary>
  [GrasshopperIO.IoId("00000000-f6f6-4752-b782-b69ae1c5acab"), UiName("Expression Text")]
  public sealed class ExpressionTextAction : ObjectAction
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ExpressionTextAction"/> class.
    /// </summary>
    /// <param name="param">The parameter affected by the change.</param>
    /// <exception cref="ArgumentNullException"><paramref name="param"/> is <c>null</c>.</exception>
    public ExpressionTextAction(AbstractParameter param)
      : base(param.InstanceId, Effects.ExpireSolution)
    {
      // The text from before the edit is captured, so the action must be created before
      // ExpressionText changes.
      Expression = param.ExpressionText;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ExpressionTextAction"/> class.
    /// </summary>
    /// <param name="reader"><inheritdoc cref="Read(IReader)" path="/param[@name='reader']"/></param>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="reader"/> is <c>null</c>.
    /// </exception>
    /// <exception cref="FormatException">
    /// <paramref name="reader"/> does not represent a valid <see cref="ExpressionTextAction"/>.
    /// </exception>
    public ExpressionTextAction(GrasshopperIO.IReader reader)
      : base(reader)
    {
      Expression = reader.String("Expression");
    }

    /// <inheritdoc />
    public override void Store(GrasshopperIO.IWriter writer)
    {
      base.Store(writer);
      writer.String("Expression", Expression);
    }

    /// <summary>
    /// Gets the original <see cref="AbstractParameter.ExpressionText"/> of the <see cref="AbstractParameter"/>.
    /// </summary>
    public string Expression { get; private set; }

    /// <inheritdoc />
    protected override void PerformUndoInternal(Document doc, IDocumentObject obj)
    {
      // Only an AbstractParameter is changed; any other object leaves this action as it was.
      if (obj is AbstractParameter param)
        (Expression, param.ExpressionText) = (param.ExpressionText, Expression);
    }

    /// <inheritdoc />
    protected override void PerformRedoInternal(Document doc, IDocumentObject obj) =>
      PerformUndoInternal(doc, obj);

    /// <inheritdoc />
    public override bool Extends(Action action) =>
      action is ExpressionTextAction other && Id == other.Id;
  }
}
