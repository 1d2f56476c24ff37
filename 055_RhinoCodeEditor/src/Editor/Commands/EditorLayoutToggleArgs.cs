/*
 * Carries an explicit show-or-hide choice for layout toggles.
 */
namespace RhinoCodeEditor.Editor.Commands {
    readonly record struct EditorLayoutToggleArgs(bool Show);
}
