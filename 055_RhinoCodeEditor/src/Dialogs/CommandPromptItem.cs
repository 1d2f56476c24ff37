/*
 * Wraps an editor command as a prompt list entry. It binds the title, tooltip, enabled and
 * highlighted state to the command, takes compact normal and highlighted icons from the active
 * theme, and runs the command when the entry is selected.
 */
using System.Linq.Expressions;

using Eto.Forms;

using RhinoCodeEditor.Commands;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Dialogs;

internal class CommandPromptItem : PromptItem
{
	protected Eto.Drawing.Icon? m_icon;
	protected Eto.Drawing.Icon? m_iconHighlighted;

	public BaseCommand Command { get; }

	private bool _cmdHighlighted;
	public bool Highlighted
	{
		get => _cmdHighlighted;
		set
		{
			// The shown image is picked by the Focused state, not by the value being assigned.
			Image = Focused ? m_iconHighlighted : m_icon;
			_cmdHighlighted = value;
		}
	}

	public CommandPromptItem(BaseCommand command) : base()
	{
		// Bind state
		this.Bind(b => b.Title, command, c => c.Title);
		this.Bind(b => b.ToolTip, command, c => c.Description);
		this.Bind(b => b.Enabled, command, c => c.Enabled);
		this.Bind(b => b.Highlighted, command, c => c.Highlighted);

		// Adjust layout
		m_layout.Spacing = new(Theme.LayoutSpacing, 0);
		m_layout.Padding = new(Theme.LayoutPadding, 0);

		// Set command info
		Command = command;
		// The command's group is copied so that Prompt can place this entry under its group
		// header.
		Group = command.Group;
	}

	public override void UpdateTheme()
	{
		base.UpdateTheme();

		// Get theme
		var theme = ThemeRegistry.ActiveTheme;

		// Set icons
		if (theme.TryGetIcon(Command.IconId, out var icon, size: IconSize.Compact))
		{
			m_icon = icon;
		}

		// Each icon is replaced only when the theme has it, so a missing style keeps the
		// previously loaded icon.
		if (theme.TryGetIcon(Command.IconId, out icon, IconStyle.Highlighted, IconSize.Compact))
		{
			m_iconHighlighted = icon;
		}

		// Set image
		Image = Focused ? m_iconHighlighted : m_icon;
	}

	// Execute command when selected
	protected override void OnSelected()
	{
		base.OnSelected();
		Command.Execute();
	}
}
