/*
 * Prompt that gets a value through the given selector, applying the base theme when it is
 * constructed.
 */
using RhinoCodeEditor.Dialogs;

namespace RhinoCodeEditor.Editor.Dialogs;

internal sealed class EditorValuePrompt<TSelector>
    : Prompt
    where TSelector : IPromptGetValueSelector
{
    public EditorValuePrompt(RCE rce, TSelector selector) : base(rce, selector)
    {
        UpdateStyle(rce);
    }

    private void UpdateStyle(RCE b)
    {
        base.UpdateTheme();
    }
}
