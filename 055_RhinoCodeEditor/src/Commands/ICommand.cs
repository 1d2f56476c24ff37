/*
 * A minimal command description with an identifier, title, description and icon identifier, and no
 * member to execute it.
 */
namespace RhinoCodeEditor.Commands;

public interface ICommand
{
    string ID { get; }
    string Title { get; }
    string Description { get; }
    string IconId { get; }
}
