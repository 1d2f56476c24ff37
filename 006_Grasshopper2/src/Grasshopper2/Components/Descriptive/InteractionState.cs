/*
 * Steps of an AI interaction: Idle, the working states, Done, four distinct Aborted reasons, and
 * Failed.
 */
namespace Grasshopper2.Components.Descriptive;

public enum InteractionState
{
  Idle,
  CallingModel,
  LookingUpDocs,
  LookingUpExample,
  AwaitingClarification,
  Compiling,
  Done,
  AbortedByUser,
  AbortedByModel,
  AbortedMessageBudget,
  AbortedDocsBudget,
  Failed
}
