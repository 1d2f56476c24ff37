/*
 * Cycles the debugger's pause-on-exception policy, held by the model's code collection, in the
 * order Unhandled, Any, None and back to Unhandled. UpdateState copies the model's policy into
 * CurrentPolicy. That property's change notification reaches the nested PolicyCycleButton through
 * a binding, and the button redraws its tooltip and icon. The command's own title and description
 * name the policy that a click will switch to. ExecuteWith only asks the model to change the
 * policy; the displayed state catches up on the next state update.
 */
using System;
using System.Threading.Tasks;

using Eto.Forms;

using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Commands;
using RhinoCodeEditor.Controls;
using RhinoCodeEditor.UI;

using Rhino;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.UI;

#pragma warning disable RCS1194
#pragma warning disable CA2214
#pragma warning disable RS0030

namespace RhinoCodeEditor.Editor.Commands;

/// <summary>
///   Defines a command which toggles the active script's pause-on-exception policy.
/// </summary>
[CommandId("editor.togglePauseOnExceptionPolicy")]
sealed class TogglePauseOnExceptionPolicyCommand : WithEditorReadyCommand
{
  /// <summary>
  ///   Gets or sets the current policy.
  /// </summary>
  public DebugPauseOnExceptionPolicy CurrentPolicy
  {
    get => _current;
    set
    {
      _current = value;
      // Raising the change notification is what pushes the new value into any PolicyCycleButton
      // bound to this property.
      OnPropertyChanged();
    }
  }

  /// <summary>
  /// Starts at the shared default, so the title and description are rewritten only once UpdateState
  /// finds a different policy in the model; until then the constructor's text stays.
  /// </summary>
  DebugPauseOnExceptionPolicy _current = _default;

  /// <summary>
  /// Shared with the nested button's field, so the command and its button start out agreeing before
  /// any binding update.
  /// </summary>
  static readonly DebugPauseOnExceptionPolicy _default = DebugPauseOnExceptionPolicy.PauseOnUnhandledException;

  /// <inheritdoc />
  public override StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange
                                                                | StateScope.PreviewChanged
                                                                | StateScope.PauseOnExceptionPolicyChanged
                                                                | StateScope.CodeDebuggerChange;

  public TogglePauseOnExceptionPolicyCommand()
  {
    Title       = Localization.LocalizeString("Toggle Pause-On-Exception Policy", 737);
    Description = Localization.LocalizeString("Toggle handling pause on exceptions in debugger", 738);
  }

  /// <inheritdoc />
  public override CommandButton CreateButton(bool compact = false) => new PolicyCycleButton(this);

  /// <inheritdoc />
  public override Task ExecuteWith(RCE rce)
  {
    // Maps the model's current policy to its successor; a value outside these three cases leaves
    // the policy unchanged. Example: PauseOnUnhandledException becomes PauseOnAnyException.
    switch (rce.GetModel().Codes.PauseOnExceptionPolicy)
    {
      case DebugPauseOnExceptionPolicy.PauseOnAnyException:
        rce.GetModel().Codes.SetPauseOnExceptionPolicy(DebugPauseOnExceptionPolicy.DoNotPauseOnExceptions);
        break;
      case DebugPauseOnExceptionPolicy.DoNotPauseOnExceptions:
        rce.GetModel().Codes.SetPauseOnExceptionPolicy(DebugPauseOnExceptionPolicy.PauseOnUnhandledException);
        break;
      case DebugPauseOnExceptionPolicy.PauseOnUnhandledException:
        rce.GetModel().Codes.SetPauseOnExceptionPolicy(DebugPauseOnExceptionPolicy.PauseOnAnyException);
        break;
    }

    return Task.CompletedTask;
  }

  /// <inheritdoc />
  public override void UpdateState(RCE rce)
  {
    base.UpdateState(rce);

    var state = rce.ActiveState;

    // The command is usable only while editing or debugging, with no preview shown and no group
    // run in progress.
    Enabled = state.CurrentState is EditorState.EditingCode or EditorState.DebuggingCode &&
              !rce.GetModel().Codes.HasPreview                                           &&
              !state.IsGroupExecuting;

    // Returning early when nothing changed avoids a redundant notification and text rewrite on
    // every state update.
    if (CurrentPolicy == rce.GetModel().Codes.PauseOnExceptionPolicy)
      return;

    // Set through the property rather than the field, so the bound button receives the new policy.
    CurrentPolicy = rce.GetModel().Codes.PauseOnExceptionPolicy;

    UpdateCommand();
  }

  /// <summary>
  ///   Updates the command's text based on the current policy.
  /// </summary>
  void UpdateCommand()
  {
    // Each case labels the next policy in the cycle, not the current one, matching what
    // ExecuteWith will set. Example: with PauseOnAnyException current, the title reads "Do Not
    // Pause on Exceptions" because a click sets DoNotPauseOnExceptions.
    switch (_current)
    {
      case DebugPauseOnExceptionPolicy.PauseOnAnyException:
        Title = Localization.LocalizeString("Do Not Pause on Exceptions", 745);

        Description = Localization.LocalizeString("Debugger will not pause on any exceptions", 746);

        break;
      case DebugPauseOnExceptionPolicy.PauseOnUnhandledException:
        Title = Localization.LocalizeString("Pause on Any Exception (Handled or not)", 747);

        Description = Localization.LocalizeString("Debugger will pause on any exception, handled or not", 748);

        break;
      case DebugPauseOnExceptionPolicy.DoNotPauseOnExceptions:
        Title = Localization.LocalizeString("Pause on Unhandled Exceptions (Default)", 749);

        Description = Localization.LocalizeString("Debugger will pause unhandled exceptions. Handled exceptions are ignored (default)",
                                                  750);

        break;
    }
  }

  /// <summary>
  ///   Defines a command-button which handles pause-on-exception state and styling.
  /// </summary>
  sealed class PolicyCycleButton : CommandButton
  {
    /// <summary>
    ///   Gets or sets the active pause-on-exception policy.
    /// </summary>
    public DebugPauseOnExceptionPolicy CurrentPolicy
    {
      get => _current;
      set
      {
        _current = value;

        UpdateTooltip();
        UpdateImage();
      }
    }

    DebugPauseOnExceptionPolicy _current = _default;

    /// <summary>
    /// Six cached icons: a default and a hover image for each of the three policies, filled by
    /// UpdateTheme.
    /// </summary>
    Eto.Drawing.Icon? _pauseOnAny;
    Eto.Drawing.Icon? _pauseOnAnyHover;
    Eto.Drawing.Icon? _pauseOnUnh;
    Eto.Drawing.Icon? _pauseOnUnhHover;
    Eto.Drawing.Icon? _pauseOnNone;
    Eto.Drawing.Icon? _pauseOnNoneHover;

    public PolicyCycleButton(TogglePauseOnExceptionPolicyCommand command)
    : base(command, true)
    {
      // Binding to the command's CurrentPolicy keeps this button in step with each policy the
      // command takes up from the model.
      this.Bind(b => b.CurrentPolicy, command, c => c.CurrentPolicy);

      // The tooltip is set right away for the starting policy; the property setter handles later
      // changes.
      UpdateTooltip();
    }

    /// <inheritdoc />
    public override void UpdateTheme()
    {
      var theme = ThemeRegistry.ActiveTheme;

      // Each icon is replaced only when the active theme supplies it, so a theme that lacks one
      // keeps the icon loaded before, or null the first time.
      if (theme.TryGetIcon("editor.togglePauseOnExceptionPolicy.pauseOnAny",       out var icon, IconStyle.Default, IconSize.Compact))
        _pauseOnAny = icon;

      if (theme.TryGetIcon("editor.togglePauseOnExceptionPolicy.pauseOnAny",       out icon, IconStyle.Hover, IconSize.Compact))
        _pauseOnAnyHover = icon;

      if (theme.TryGetIcon("editor.togglePauseOnExceptionPolicy.pauseOnUnhandled", out icon, IconStyle.Default, IconSize.Compact))
        _pauseOnUnh = icon;

      if (theme.TryGetIcon("editor.togglePauseOnExceptionPolicy.pauseOnUnhandled", out icon, IconStyle.Hover, IconSize.Compact))
        _pauseOnUnhHover = icon;

      if (theme.TryGetIcon("editor.togglePauseOnExceptionPolicy.pauseOnNone",      out icon, IconStyle.Default, IconSize.Compact))
        _pauseOnNone = icon;

      if (theme.TryGetIcon("editor.togglePauseOnExceptionPolicy.pauseOnNone",      out icon, IconStyle.Hover, IconSize.Compact))
        _pauseOnNoneHover = icon;

      // The icon fields are filled before the base theme update runs.
      base.UpdateTheme();
    }

    /// <summary>
    /// Only Enabled is bound from the command here; the policy binding is made in the constructor.
    /// </summary>
    protected override void CreateBindings(BaseCommand command) =>
      this.Bind(b => b.Enabled, command, c => c.Enabled);

    /// <inheritdoc />
    protected override void UpdateImage()
    {
      // A disabled button shows the icon set's disabled image whatever the policy; an enabled one
      // picks the hover or plain icon of its policy. Example: enabled, hovered and
      // PauseOnUnhandledException gives _pauseOnUnhHover.
      switch (_current)
      {
        case DebugPauseOnExceptionPolicy.PauseOnAnyException:
          Image = Enabled ? m_isHover ? _pauseOnAnyHover : _pauseOnAny : m_iconSet.GetIcon(IconStyle.Disabled);
          break;
        case DebugPauseOnExceptionPolicy.PauseOnUnhandledException:
          Image = Enabled ? m_isHover ? _pauseOnUnhHover : _pauseOnUnh : m_iconSet.GetIcon(IconStyle.Disabled);
          break;
        case DebugPauseOnExceptionPolicy.DoNotPauseOnExceptions:
          Image = Enabled ? m_isHover ? _pauseOnNoneHover : _pauseOnNone : m_iconSet.GetIcon(IconStyle.Disabled);
          break;
      }
    }

    /// <summary>
    ///   Updates the button's tooltip based on the current policy.
    /// </summary>
    void UpdateTooltip()
    {
      // The first line of each tooltip states the current policy, and the second line states what
      // a click does, which is the next policy in the cycle.
      switch (_current)
      {
        case DebugPauseOnExceptionPolicy.PauseOnAnyException:
          ToolTip = Localization.LocalizeString("Pausing on Any exception, handled or not.", 739)
                  + Environment.NewLine
                  + Localization.LocalizeString("Click to skip exceptions", 740);

          break;

        case DebugPauseOnExceptionPolicy.PauseOnUnhandledException:
          ToolTip = Localization.LocalizeString("Pausing on Unhandled exceptions (default).", 741)
                  + Environment.NewLine
                  + Localization.LocalizeString("Click to pause on any exception", 742);
          break;

        case DebugPauseOnExceptionPolicy.DoNotPauseOnExceptions:
          ToolTip = Localization.LocalizeString("Not pausing on any exceptions.", 743)
                  + Environment.NewLine
                  + Localization.LocalizeString("Click to pause on unhandled exceptions. Handled exceptions are ignored (default)",
                                                744);
          break;
      }
    }
  }
}
