using Grasshopper2.Doc;
using Grasshopper2.Types.Colour;
using GrasshopperIO;

namespace Grasshopper2.Undo.Actions
{
  /// <summary>
  /// Object that models the changing of an active objects colour.
  /// See <see cref="BaseUndoAction"/> for more information about undo operations.
  /// </summary>
  [IoId("00000000-72e5-4ba9-8173-3a229daf4e9d")]
  public sealed class ObjectColourOverrideAction : ObjectAction<ActiveObject>
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ObjectColourOverrideAction"/> class, and
    /// records the object's ColourOverride.
    /// </summary>
    /// <param name="obj">Object to record.</param>
    public ObjectColourOverrideAction(ActiveObject obj)
    : base(obj.InstanceId, Effects.ExpireDisplay)
    {
      // The override is captured at construction, so the action must be created before the colour
      // is changed; the first undo then restores this value.
      Colour = (obj as Parameters.IParameter)?.ColourOverride;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ObjectColourOverrideAction"/> class from an
    /// archive.
    /// </summary>
    /// <param name="reader">Reader to get data from.</param>
    public ObjectColourOverrideAction(IReader reader)
    : base(reader)
    {
      // A null override is never written, so on reading a missing entry stands for no override.
      Colour = reader.Storable<Colour>("Colour");
    }

    /// <summary>
    /// Write this instance to an archive.
    /// Implement this method to store your action on the writer.
    /// Do not forget to call your base implementation first.
    /// </summary>
    /// <param name="writer">Destination archive.</param>
    public override void Store(IWriter writer)
    {
      base.Store(writer);
      // Null means the object had no override; the key is omitted rather than stored empty.
      if (Colour is not null)
        writer.Storable("Colour", Colour);
    }

    /// <summary>
    /// Gets or sets the colour override currently stored by this instance.
    /// </summary>
    public Colour? Colour { get; set; }

    /// <summary>
    /// Perform the undo operation.
    /// </summary>
    /// <param name="doc"> Document in which the undo action is being performed.</param>
    /// <param name="obj">Undo target object (in this instance the active object we are resetting the colour of).</param>
    protected override void PerformUndoInternalT(Document doc, ActiveObject obj)
    {
      if (obj is Parameters.IParameter p)
        (p.ColourOverride, Colour) = (Colour, p.ColourOverride);
      //Effects.ExpireDisplay is sufficient.
    }

    /// <summary>
    /// Performs the 'redo' operation.
    /// </summary>
    /// <param name="doc">Document in which the action is being executed.</param>
    /// <param name="obj">Undo target object (in this instance the active object we are resetting the colour of).</param>
    protected override void PerformRedoInternalT(Document doc, ActiveObject obj)
    {
      // Undo swaps the stored and current colours, so running it again reverses it; undo and redo
      // must therefore strictly alternate.
      PerformUndoInternalT(doc, obj);
    }
  }
}
