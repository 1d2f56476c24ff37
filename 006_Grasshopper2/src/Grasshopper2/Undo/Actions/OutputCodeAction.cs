using System;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;

namespace Grasshopper2.Undo.Actions
{
  /// <summary>
  /// Action that keeps track of output name and info changes for components.
  /// </summary>
  [IoId("00000000-7d3c-47b2-aa45-a83526a79d66"), UiName("Output Code")]
  public sealed class OutputCodeAction : ObjectAction<IParameter>
  {
    /// <summary>
    /// Create a new <see cref="OutputCodeAction" />.
    /// </summary>
    /// <param name="output">Parameter that was manipulated.</param>
    public OutputCodeAction(IParameter output)
      : base(output.InstanceId, Effects.ExpireLayout)
    {
      Name = output.Nomen.Name;
      Info = output.Nomen.Info;
      // The fallback name is stored with name and info so all three come back together.
      FallbackName = output.FallbackName;
    }

    /// <summary>
    /// Read a previously serialized action.
    /// </summary>
    /// <param name="reader">A reader that can deserialize this action.</param>
    public OutputCodeAction(IReader reader)
      : base(reader)
    {
      Name = reader.String("Name");
      Info = reader.String("Info");
      FallbackName = reader.String("FallbackName");
    }

    /// <summary>
    /// Serialize this action to a stream.
    /// </summary>
    /// <param name="writer">A writer that can serialize this action.</param>
    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.String("Name", Name);
      writer.String("Info", Info);
      writer.String("FallbackName", FallbackName);
    }


    /// <summary>
    /// Previous or next output name.
    /// </summary>
    public string Name { get; private set; }
    /// <summary>
    /// Previous or next output description.
    /// </summary>
    public string Info { get; private set; }
    /// <summary>
    /// Previous or next output fallback name.
    /// </summary>
    public string FallbackName { get; private set; }


    /// <summary>
    /// Modifies the object to restore its state from before the command started.
    /// </summary>
    /// <param name="doc">Active document.</param>
    protected override void PerformUndoInternalT(Document doc, IParameter output)
    {
      // All three current values are read before any write so they can be swapped back.
      var prevName = output.Nomen.Name;
      var prevInfo = output.Nomen.Info;
      var prevFallback = output.FallbackName;

      // Name and info are set in one call, then the fallback name separately.
      output.ModifyNameAndInfo(Name, Info);
      output.FallbackName = FallbackName;

      Name = prevName;
      Info = prevInfo;
      FallbackName = prevFallback;
    }

    /// <summary>
    /// Modifies the object to restore its state after the command has ended.
    /// This redoes an undone command.
    /// </summary>
    /// <param name="doc">Active document.</param>
    protected override void PerformRedoInternalT(Document doc, IParameter output)
    {
      // Redo repeats the swap, since the fields alternate between old and new.
      PerformUndoInternalT(doc, output);
    }
  }
}
