/*
 * An options change record with an Id, an overall flag and one flag per OptionsScope group.
 */
namespace RhinoCodeEditor.Editor;

interface IOptionsChange : IPropertyChange<OptionsScope>
{
    Guid Id { get; }
    bool OptionsChanged { get; }
    bool EditingOptionsChanged { get; }
    bool EditorOptionsChanged { get; }
    bool LayoutOptionsChanged { get; }
}
