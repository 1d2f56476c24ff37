/*
 * Undo record for an AI component's interaction state. The constructor captures the prompt, source
 * code, info text and last message. Store and the reader constructor persist these values,
 * skipping null or empty strings and a null message. Undo and redo share one method, which swaps
 * the recorded state with the component's current state and rebuilds its logic and parameters, so
 * each call toggles between the two snapshots.
 */
using GrasshopperIO;

using Grasshopper2.Doc;
using Grasshopper2.UI;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;

namespace Grasshopper2.Components.Descriptive;

[IoId("00000000-a1c0-4c2b-9724-56cfe1c58611")]
[UiName("AI Interaction")]
public sealed class AiComponentStateAction : ObjectAction<AiComponent>
{
  public AiComponentStateAction(AiComponent ai)
  : base(ai.InstanceId, Effects.ExpireLayout | Effects.ExpireSolution)
  {
    Info = ai.Nomen.Info;
    UserPrompt = ai.UserPrompt;
    SourceCode = ai.SourceCode;
    LastMessage = ai.LastInteractionMessage;
  }

  public AiComponentStateAction(IReader reader)
  : base(reader)
  {
    if (reader.HasItem("UserPrompt")) UserPrompt = reader.String("UserPrompt");
    if (reader.HasItem("SourceCode")) SourceCode = reader.String("SourceCode");
    if (reader.HasItem("Info")) Info = reader.String("Info");
    if (reader.HasItem("LastMessage")) LastMessage = reader.Storable<Message>("LastMessage");
  }

  public override void Store(IWriter writer)
  {
    base.Store(writer);

    if (!string.IsNullOrEmpty(UserPrompt)) writer.String("UserPrompt", UserPrompt);
    if (!string.IsNullOrEmpty(SourceCode)) writer.String("SourceCode", SourceCode);
    if (!string.IsNullOrEmpty(Info)) writer.String("Info", Info);
    if (LastMessage is not null) writer.Storable("LastMessage", LastMessage);
  }

  string Info { get; set; }
  string UserPrompt { get; set; }
  string SourceCode { get; set; }
  Message LastMessage { get; set; }

  /// <summary>
  /// The current values are read before AssignInteractionState overwrites them, and are stored back
  /// afterwards so the next call restores them.
  /// </summary>
  protected override void PerformUndoInternalT(Doc.Document doc, AiComponent obj)
  {
    var currentUserInput = obj.UserPrompt;
    var currentSourceCode = obj.SourceCode;
    var currentInfo = obj.Nomen.Info;
    var currentLastMessage = obj.LastInteractionMessage;

    obj.AssignInteractionState(UserPrompt, SourceCode, Info, LastMessage);
    obj.RebuildLogicAndReshapeParameters();

    UserPrompt = currentUserInput;
    SourceCode = currentSourceCode;
    Info = currentInfo;
    LastMessage = currentLastMessage;
  }

  /// <summary>
  /// Redo reuses the swap, because swapping a second time puts back the state that undo replaced.
  /// </summary>
  protected override void PerformRedoInternalT(Doc.Document doc, AiComponent obj)
    => PerformUndoInternalT(doc, obj);
}
