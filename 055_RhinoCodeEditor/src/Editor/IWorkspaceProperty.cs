/*
 * Adds workspace access to a scoped property through GetWorkspace and ReturnWorkspace, which are
 * named as a pair.
 */
using RhinoCodeEditor.Models;

namespace RhinoCodeEditor.Editor;

interface IWorkspaceProperty<TScope, TChange> : IProperty<TScope, TChange>
    where TScope : Enum
    where TChange : IPropertyChange<TScope>
{
    Workspace GetWorkspace();
    void ReturnWorkspace();
}
