/*
 * Creates a menu entry for a single pause-on-exception policy. Each instance is constructed with
 * one DebugPauseOnExceptionPolicy value and labeled to match it, while the inherited base holds
 * the policy and carries out the toggle.
 */
namespace RhinoCodeEditor.Commands
{
  using Rhino.Runtime.Code.Editor.Commands;
  using Rhino.Runtime.Code.Execution.Debugging;
  using RhinoCodeEditor.Aspects;

  [CommandIdentity("editor.togglePauseOnExceptionPolicy")]
  public class TogglePauseOnExceptionPolicyCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.TogglePauseOnExceptionPolicyCommand<TEditor> where TEditor : IEditor
  {
    public TogglePauseOnExceptionPolicyCommand(DebugPauseOnExceptionPolicy policy)
      : base(policy)
    {
      // m_policy can be read here because the base constructor runs first and has already stored
      // the policy passed in. A value other than Any, Uncaught or None matches no case and leaves
      // Title and Description as the base set them.
      switch (m_policy)
      {
        // Any pauses on every exception, handled or not.
        case DebugPauseOnExceptionPolicy.Any:
          Title = Rhino.UI.Localization.LocalizeString("Pause on Any Exception (Handled or not)", 483);
          Description = Rhino.UI.Localization.LocalizeString("Debugger will pause on Any exception, handled or not.", 484);
          break;
        // Uncaught pauses only on unhandled exceptions, and its label marks it as the default.
        case DebugPauseOnExceptionPolicy.Uncaught:
          Title = Rhino.UI.Localization.LocalizeString("Pause on Unhandled Exceptions (Default)", 485);
          Description = Rhino.UI.Localization.LocalizeString("Debugger will only pause on Unhandled exceptions. Handled exceptions are ignored (default).", 486);
          break;
        // None never pauses on exceptions, so an unhandled error ends the run without stopping in
        // the debugger.
        case DebugPauseOnExceptionPolicy.None:
          Title = Rhino.UI.Localization.LocalizeString("Do Not Pause on Exceptions", 487);
          Description = Rhino.UI.Localization.LocalizeString("Debugger will not pause on any exceptions.", 488);
          break;
      }
    }

    protected override string GetErrorMessage()
    {
      return Rhino.UI.Localization.LocalizeString("Error Toggling Pause-On-Exception Policy", 489);
    }
  }
}
