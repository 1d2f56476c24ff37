/*
 * An options tab with one call that applies its settings and one that resets them.
 */
namespace RhinoCodeEditor.Editor.Controls;

public interface IEditorOptionsTab
{
    void UpdateOptions();
    void ResetOptions();
}
