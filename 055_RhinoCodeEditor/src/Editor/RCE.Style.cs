/*
 * Style property of the editor. It holds window placement kept in the workspace's style and the
 * current control board. Each setter, and TriggerThemeChange, sets a flag in one shared
 * StyleChange before calling Trigger. StyleChange stores its flags as bits of its scope and only
 * ever adds bits, starting with Theme set, so earlier flags stay set.
 */
using System;
using Eto.Drawing;
using RhinoCodeEditor.Editor.Controls;
using RhinoCodeEditor.Models;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Editor;

internal interface IStyle
{
    public IControlBoard ControlBoard { get; set; }
    public WorkspaceEditorWindow Window { get; set; }
}

internal interface IStyleChange : IPropertyChange<StyleScope>
{
}

internal sealed class RCEStyle : WorkspaceProperty<StyleScope, IStyleChange>, IStyle
{
    public static WorkspaceStyle DefaultStyle { get; } = new WorkspaceStyle
    {
        Window = new WorkspaceEditorWindow(Point.Empty, new Size(550, 600))
    };

    private IControlBoard _controlBoard;
    private readonly StyleChange _change = new();
    public override IStyleChange CurrentChange => _change;

    public WorkspaceEditorWindow Window
    {
        // Falls back to a 550 by 600 window at the origin when the workspace stores none.
        get => (m_workspace.Style.Window ?? DefaultStyle.Window);
        set
        {
            // Once the workspace is returned, window changes are dropped with no notification.
            if (m_workspaceClosed)
                return;

            m_workspace.Style.Window = value;
            _change.WindowChanged = true;

            Trigger();
        }
    }
        
    public IControlBoard ControlBoard
    {
        get => _controlBoard;
        set
        {
            _controlBoard = value;
            _change.ControlBoardChanged = true;
            
            Trigger();
        }
    }

    public RCEStyle(RCE b, Workspace workspace) : base(workspace) {}

    public void TriggerThemeChange()
    {
        _change.ThemeChanged = true;
        Trigger();
    }

    public WorkspaceStyle GetStyle()
    {
        // Combines the defaults with the workspace's style using WorkspaceStyle's | operator.
        return DefaultStyle | m_workspace.Style;
    }
    
    private sealed class StyleChange : PropertyChange<StyleScope>, IStyleChange
    {
        public sealed override StyleScope Scope { get; protected set; }
        /// <summary>
        /// Any assignment, even false, sets the bit; none of these setters clears it.
        /// </summary>
        public bool ThemeChanged { get => Scope.HasFlag(StyleScope.Theme); set => Scope |= StyleScope.Theme; }
        public bool WindowChanged { get => Scope.HasFlag(StyleScope.Window); set => Scope |= StyleScope.Window; }
        public bool ControlBoardChanged { get => Scope.HasFlag(StyleScope.ControlBoard); set => Scope |= StyleScope.ControlBoard; }

        public StyleChange()
        {
            this.Scope = StyleScope.Theme;
        }

        /// <summary>
        /// ORs the given bits in, so scopes add up, e.g. Theme then Window gives both.
        /// </summary>
        public sealed override void SetScope(StyleScope scope)
        {
            this.Scope |= scope;
        }
    }
}

[Flags]
public enum StyleScope : ulong
{
    None = 0,
    Any = ulong.MaxValue,
    Theme = 1 << 8,
    Window = 1 << 12,
    ControlBoard = 1 << 16
}
