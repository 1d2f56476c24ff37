/*
 * A pick-list prompt: a prompt string plus the PromptItem choices it offers.
 */
namespace RhinoCodeEditor.Components;

public interface IPromptPickValueSelector
{
    string Prompt { get; }
    IEnumerable<PromptItem> GetValueItems();
}
