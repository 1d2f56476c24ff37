/*
 * A change record that exposes its scope flags and a test for one scope.
 */
namespace RhinoCodeEditor.Editor;

internal interface IPropertyChange<TScope>
    where TScope : Enum
{
    TScope Scope { get; }
    bool HasScope(TScope scope);
}
