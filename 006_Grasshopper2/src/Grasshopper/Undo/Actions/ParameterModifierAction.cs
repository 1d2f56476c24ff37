using Rhino.Geometry;
using Grasshopper.Doc;
using GrasshopperIO;

namespace Grasshopper.Undo.Actions
{
  /// <summary>
  /// Represents a action related to changing parameter modifiers.
  /// </summary>
  /// <since>7.0</since>
  [IoId("00000000-b10b-4eb6-b8fa-d139c8a36d6b")]
  public sealed class ParameterModifierAction : ObjectAction<Parameters.IParameter>
  {
    /// <summary>
    /// Create a new ParameterModifierAction instance with the supplied parameter.
    /// </summary>
    /// <param name="param">Parameter whose modifiers are recorded.</param>
    /// <since>7.0</since>
    public ParameterModifierAction(Parameters.IParameter param) : base(param.InstanceId, Effects.ExpireLayout | Effects.ExpireSolution | Effects.ExpirePreview)
    {
      // The action holds this modifiers instance; later edits to the same instance would change
      // what undo restores.
      this.Modifiers = param.Modifiers;
    }

    /// <summary>
    /// Create a new action instance using an IReader.
    /// </summary>
    /// <param name="reader">Reader to deserialize the action.</param>
    /// <since>7.0</since>
    public ParameterModifierAction(IReader reader) : base(reader)
    {
      Modifiers = reader.Storable<Data.Modifiers>("Modifiers");
    }

    /// <inheritdoc/>
    public override void Store(IWriter writer)
    {
      base.Store(writer);

      writer.Storable("Modifiers", Modifiers);
    }
    
    /// <summary>
    /// Modifiers of parameter.
    /// </summary>
    /// <since>7.0</since>
    public Data.Modifiers Modifiers
    {
      get; set;
    }

    /// <inheritdoc/>
    protected override void PerformUndoInternalT(Doc.Document doc, Parameters.IParameter obj)
    {
      var temp = obj.Modifiers;

      // Swap so the action keeps the replaced modifiers, making redo the same operation.
      obj.Modifiers = this.Modifiers;
      this.Modifiers = temp;
    }

    /// <inheritdoc/>
    protected override void PerformRedoInternalT(Doc.Document doc, Parameters.IParameter obj)
    {
      // Redo is the same swap as undo.
      this.PerformUndoInternalT(doc, obj);
    }
  }
}
