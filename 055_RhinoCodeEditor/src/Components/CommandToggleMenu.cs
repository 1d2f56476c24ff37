/*
 * Shows a toggle command as a menu button whose icon reflects both whether the command can run and
 * whether it is on. Both constructors bind Command.Mode one way to OnCommandModeChanged. That
 * method stores the mode in m_toggled and asks GetStyle for the icon to redraw.
 */
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Projects;
using RhinoCodeEditor.UI;
using Binding = Eto.Forms.Binding;

namespace RhinoCodeEditor.Components;

/// <summary>
/// Allows a command to be bound to a button.
/// </summary>
public class CommandToggleMenu : CommandButtonMenu<IToggleCommand>
{
    #region Fields
    
    /// <summary>
    /// Last mode pushed from the binding, which GetStyle reads to choose the highlighted icon.
    /// </summary>
    protected bool m_toggled;
    
    #endregion
    
    #region Constructors
    
    public CommandToggleMenu()
    {
        // The getter is null, so this binding only pushes values from Command.Mode into
        // OnCommandModeChanged and never reads back.
        var modeBinding = Binding.Delegate<CommandToggleMenu, bool>(null, (c, m) => c.OnCommandModeChanged(m));
        var commandBinding = Binding.Property((CommandToggleMenu m) => m.Command.Mode);
        this.Bind(modeBinding, this, commandBinding, DualBindingMode.OneWay);
    }

    public CommandToggleMenu(string iconId) : base (iconId)
    {
        var modeBinding = Binding.Delegate<CommandToggleMenu, bool>(null, (c, m) => c.OnCommandModeChanged(m));
        var commandBinding = Binding.Property((CommandToggleMenu m) => m.Command.Mode);
        this.Bind(modeBinding, this, commandBinding, DualBindingMode.OneWay);
    }

    #endregion
    
    #region Methods

    /// <summary>
    /// Called when the mode of the command changes, such as de/activating.
    /// </summary>
    protected virtual void OnCommandModeChanged(bool mode)
    {
        m_toggled = mode;
        Image = m_iconSet.GetIcon(Theme, GetStyle())!;
    }
    
    /// <inheritdoc />
    protected override IconStyle GetStyle()
    {
        // NOTE: This 'Command' may never be assigned.
        if (Command?.CanExecute != true) return IconStyle.Disabled;
        // Disabled takes priority over toggled, so a command with Mode true but CanExecute false
        // still shows the disabled icon.
        return m_toggled ? IconStyle.Highlighted : IconStyle.Default;
    }
    
    #endregion
}
