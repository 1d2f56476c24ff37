/*
 * Property tied to a workspace. It keeps the workspace for subclasses, and ReturnWorkspace sets
 * m_workspaceClosed, which subclasses check before writing to it.
 */
using System;
using RhinoCodeEditor.Models;

namespace RhinoCodeEditor.Editor;

internal abstract class WorkspaceProperty<TScope, TChange> : Property<TScope, TChange>, IWorkspaceProperty<TScope, TChange>
    where TScope : Enum
    where TChange : IPropertyChange<TScope>
{
    protected bool m_workspaceClosed = false;
    protected Workspace m_workspace;

    public WorkspaceProperty(Workspace workspace) => m_workspace = workspace;

    public Workspace GetWorkspace() => m_workspace;

    public virtual void ReturnWorkspace()
    {
        m_workspaceClosed = true;
    }
}
