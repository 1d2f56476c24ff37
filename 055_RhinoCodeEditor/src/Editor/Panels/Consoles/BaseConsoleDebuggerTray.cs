/*
 * Base for console trays that host a debugger view of type TDebuggerTree, created with the tray
 * and set as its content. Each debug notification (view, started, updated, stopped) first sets the
 * context marker label from the code's debug controls, then passes the code and controls on to the
 * view. Subclasses can override ViewRun to leave the label alone, or OnTreeSelectionChanged to
 * react to tree selection.
 */
using System;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.Debugger.Views;
using Code=Rhino.Runtime.Code.Code;
using ContextIdentity=Rhino.Runtime.Code.Execution.ContextIdentity;

namespace RhinoCodeEditor.Editor.Panels.Consoles;

internal abstract class BaseConsoleDebuggerTray<TDebuggerTree> : BaseConsoleTray
    where TDebuggerTree : DebuggerView, new()
{
    public TDebuggerTree DebugView => m_view;
    
    protected readonly TDebuggerTree m_view = new();

    protected BaseConsoleDebuggerTray(ICommands b, string header, CodeEditorLaunchOptions options, bool showCtxLabel = true) : base(header, options)
    {
        m_view.SelectionChanged += OnTreeSelectionChanged;
        m_container.Content = m_view;

        // When false, the marker is never added to the header, but ViewRun still sets its text.
        if (showCtxLabel)
        {
            m_header.RightTray.AddToTray(m_ctxMarker);
        }
    }
    
    public virtual void View(Code code)
    {
        ViewRun(code.DebugControls);
        m_view.View(code, code.DebugControls);
    }
    
    public virtual void OnDebugStarted(Code code)
    {
        ViewRun(code.DebugControls);
        m_view.OnDebugStarted(code, code.DebugControls);
    }
    
    public virtual void OnDebugUpdated(Code code)
    {
        ViewRun(code.DebugControls);
        m_view.OnDebugUpdated(code, code.DebugControls);
    }

    public virtual void OnDebugStopped(Code code)
    {
        ViewRun(code.DebugControls);
        m_view.OnDebugStopped(code, code.DebugControls);
    }

    public override void ClearView()
    {
        m_ctxMarker.SetClear();
        m_view.Clear();
    }

    public override void UpdateStyle(RCE rce)
    {
        base.UpdateStyle(rce);
        m_view.UpdateTheme();
    }
    
    protected virtual void ViewRun(Rhino.Runtime.Code.Execution.Debugging.IDebugControls controls)
    {
        // The label follows the context of the current frame of the current thread in the debug
        // results.
        m_ctxMarker.SelectContext(controls.Results.CurrentThread.CurrentFrame.ContextId);
    }
    
    protected virtual void ViewRun(ContextIdentity contextIdentity)
    {
        m_ctxMarker.SelectContext(contextIdentity);
    }
    
    protected virtual void OnTreeSelectionChanged(object sender, EventArgs e){}

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // The handler and the view are detached here, before the base panel is disposed.
            m_view.SelectionChanged -= OnTreeSelectionChanged;
            m_view.Dispose();
            m_container.Content = null;
        }
        
        base.Dispose(disposing);
    }
}
