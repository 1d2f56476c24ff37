/*
 * Adapts the terminal aspect for the Eto UI. It adds a font that raises change notifications, a
 * tooltip string, and a context menu of the base aspect's copy, clear, zoom-reset and line-capture
 * toggle commands. Base events are raised on the UI thread either synchronously or queued.
 */
using System;

using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;

using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Aspects;

/// <summary>
/// Represents the editor terminal view-model. Serves basically as a terminal view-plain binder.
/// </summary>
public class EditorTerminalVM : TerminalAspect, IEditorTerminal
{
    public Font Font
    {
        get => m_font;
        set
        {
            // Raises a change only for a different value, so setting the same font again does not
            // redraw bound views.
            if (m_font != value)
            {
                m_font = value;
                OnPropertyChanged(nameof(Font));
            }
        }
    }

    public string TraceBackTip { get; protected set; } = Localization.LocalizeString("Click to open file", 1475);

    protected string m_defaultTitle = Localization.LocalizeString("Terminal", 273);

    protected Font m_font = Font.Empty;

    public EditorTerminalVM() : base()
    {
        Title = m_defaultTitle;
    }

    public virtual IGroupMenu GetMenu()
    {
        var menu = new CommandGroupMenu("editor.terminal.menu", string.Empty);
        menu.Add(CopyContentsCommand);
        menu.Add(ClearCommand);
        menu.Add(ResetZoomCommand);
        menu.Add(ToggleCaptureLineByLineCommand);
        return menu;
    }

    protected override void InvokeEvent(Action action)
    {
        Eto.Forms.Application.Instance.Invoke(action);
    }

    /// <summary>
    /// AsyncInvoke queues the action on the UI thread and returns at once, so the caller is not
    /// blocked until it runs.
    /// </summary>
    protected override void InvokeAsyncEvent(Action action)
    {
        Eto.Forms.Application.Instance.AsyncInvoke(action);
    }

}
