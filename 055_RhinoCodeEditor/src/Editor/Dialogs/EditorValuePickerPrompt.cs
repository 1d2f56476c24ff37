/*
 * Prompt that picks a value through the given selector and applies the base theme as soon as it is
 * built.
 */
using RhinoCodeEditor.Dialogs;

namespace RhinoCodeEditor.Editor.Dialogs;

internal sealed class EditorValuePickerPrompt<TSelector>
    : Prompt
    where TSelector : IPromptPickValueSelector
{
    public EditorValuePickerPrompt(RCE rce, TSelector selector) : base(rce, selector)
    {
        UpdateStyle(rce);
    }

    private void UpdateStyle(RCE b)
    {
        base.UpdateTheme();
    }
}
