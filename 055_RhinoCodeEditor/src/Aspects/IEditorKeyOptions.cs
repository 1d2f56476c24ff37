/*
 * Adds key binding options to the key options and options group aspects: a bound-only toggle,
 * commands to assign and reset a binding, the KeysVM view model, and search placeholder and prompt
 * texts.
 */
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Commands;

namespace RhinoCodeEditor.Aspects
{
  public interface IEditorKeyOptions
    : IKeyOptionsAspect, IOptionsGroupAspect
  {
    IToggleCommand ToggleBoundOnlyCommand { get; }
    /// <summary>
    /// AssignOneCommand takes both a ParentAt and a KeyBinding, while ResetOneCommand takes only
    /// the KeyBinding.
    /// </summary>
    IOneCommand<ParentAt, KeyBinding> AssignOneCommand { get; }
    IOneCommand<KeyBinding> ResetOneCommand { get; }

    KeysVM KeysAspect { get; }
    string SearchPlaceholder { get; }
    string SearchKeysPlaceholder { get; }
    string SearchKeysPrompt { get; }
  }
}
