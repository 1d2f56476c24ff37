/*
 * Wraps a command as a prompt entry. Its title, tooltip, enabled state and group follow the
 * command through bindings. Its icon is looked up by command id in the active theme. Selecting it
 * runs the command after the base selection handling.
 */
using System.Threading.Tasks;
using Eto.Drawing;
using Eto.Forms;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Commands;

using RhinoCodeEditor.UI;
using Binding = Eto.Forms.Binding;

namespace RhinoCodeEditor.Components;

public class CommandPromptItem : PromptItem
{
  protected ICommand m_command;
  
  public CommandPromptItem(ICommand command)
  {
    m_layout.Spacing = new Size(Theme.LayoutSpacing, 0);
    m_layout.Padding = new Padding(Theme.LayoutPadding, 0);
    m_command = command;
    
    this.Bind(
        Binding.Delegate<CommandPromptItem, string?>(null, (c, id) => c.OnCommandIdChanged(id)),
        m_command,
        Binding.Property<ICommand, string?>(m => m.Id));

    this.Bind(b => b.Title, m_command, c => c.Title);
    this.Bind(b => b.ToolTip, m_command, c => c.Description);
    this.Bind(b => b.Enabled, m_command, c => c.CanExecute);
    this.Bind(b => b.Group, m_command, c => c.Group);
  }

  protected virtual void OnCommandIdChanged(string? id)
  {
    // A null id is looked up as an empty key; if the theme has no icon for the id, the previous
    // Image stays in place.
    id ??= string.Empty;

    if (ThemeRegistry.ActiveTheme.TryGetIcon(id, out var image, IconStyle.Default, IconSize.Compact))
      Image = image;
  }

  protected override async Task OnSelected()
  {
    await base.OnSelected();
    
    await m_command.Execute();
  }
}
