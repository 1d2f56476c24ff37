using System;
using Rhino.Geometry;
using Grasshopper.Doc;
using GrasshopperIO;
using Grasshopper.Types.Colour;

namespace Grasshopper.Undo.Actions
{
  /// <summary>
  /// Represents a action related to changing object colour override.
  /// </summary>
  /// <since>9.10</since>
  [IoId("00000000-1d7c-4884-ad63-cb3f8741ab78")]
  public sealed class ObjectColourOverrideAction : ObjectAction<ActiveObject>
  {
    /// <summary>
    /// Create a new ObjectColourOverrideAction instance with the supplied document object.
    /// </summary>
    /// <param name="obj">Object whose colour override is recorded.</param>
    /// <since>9.10</since>
    public ObjectColourOverrideAction(ActiveObject obj) : base(obj.InstanceId, Effects.ExpirePreview)
    {
      this.Colour = obj.ColourOverride;
    }

    /// <summary>
    /// Create a new action instance using an IReader.
    /// </summary>
    /// <param name="reader">Reader to deserialize the action.</param>
    /// <since>9.10</since>
    public ObjectColourOverrideAction(IReader reader) : base(reader)
    {
      // Reads back the colour written by Store; absent when no override was recorded.
      Colour = reader.Storable<Colour>("Colour");
    }

    /// <inheritdoc/>
    public override void Store(IWriter writer)
    {
      base.Store(writer);

      // A null colour is not written, so a missing entry on read stands for "no override".
      if (Colour != null)
      {
        writer.Storable("Colour", Colour);
      }
    }
    
    /// <summary>
    /// Colour display state of object (can be null if object does not override preview colours).
    /// </summary>
    /// <since>9.10</since>
    public Colour Colour
    {
      get; set;
    }

    /// <inheritdoc/>
    protected override void PerformUndoInternalT(Doc.Document doc, ActiveObject obj)
    {
      var temp = obj.ColourOverride;

      // Swapping makes this action hold the state just replaced, so the same swap serves as redo.
      obj.ColourOverride = this.Colour;
      this.Colour = temp;
    }

    /// <inheritdoc/>
    protected override void PerformRedoInternalT(Doc.Document doc, ActiveObject obj)
    {
      // Undo and redo are the same swap; each call flips between the two states.
      this.PerformUndoInternalT(doc, obj);
    }
  }
}
