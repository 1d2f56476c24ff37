/*
 * Serves as the base for prompt list entries. It adds a group name and a public Select that runs
 * OnSelected. It also colours the title from the active theme, using a different colour when the
 * entry is disabled.
 */
using System.Text.RegularExpressions;

using Eto.Drawing;
using Eto.Forms;

using RhinoCodeEditor.Controls;
using RhinoCodeEditor.Models;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Dialogs;

internal abstract class PromptItem : ControlListItem
{
	protected Color m_textColor;
	protected Color m_disabledTextColor;

	protected TableLayout m_layout;

	protected readonly Label m_titleLabel;

	public string Group { get; protected set; }

	public void Select() => OnSelected();

	public override void UpdateTheme()
	{
		base.UpdateTheme();

		// Set colors
		var theme = ThemeRegistry.ActiveTheme;
		m_textColor = theme.ActiveTextColor;
		m_disabledTextColor = theme.TextColor;

		// The image slot takes the theme's compact icon size, so every entry's image area matches.
		var size = theme.GetIconSize(IconSize.Compact);
		m_imageContainer.Width = size.Width;
		m_imageContainer.Height = size.Height;

		UpdateLabelColor();
	}

	private void UpdateLabelColor()
    {
		// Uses the colours stored by the last UpdateTheme call.
		m_titleLabel.TextColor = Enabled ? m_textColor : m_disabledTextColor;
    }

	private void OnTitleEnabledChanged(Label label, bool enabled)
	{
		UpdateLabelColor();
	}
}
