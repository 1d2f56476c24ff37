/*
 * Provides a non-selectable header row that labels a group in the prompt list. Passes returns true
 * for any filter, so the header stays visible while its items are filtered.
 */
using Eto.Drawing;
using Eto.Forms;

using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Dialogs;

internal sealed class PromptGroupItem : PromptItem
{
	private readonly Label _header;

	public PromptGroupItem(string header) : base()
	{
		_header = new Label()
		{
			Text = header,
			TextAlignment = TextAlignment.Center,
			VerticalAlignment = VerticalAlignment.Center,
			Font = SystemFonts.Default(12, FontDecoration.None),
		};

		Selectable = false;
		// Keeps the current minimum width and fixes the height to the theme's group height.
		MinimumSize = new(MinimumSize.Width, Theme.ItemGroupHeight);

		Content = new TableLayout()
		{
			BackgroundColor = Eto.Drawing.Colors.White,
			Rows =
			{
				_header
			}
		};
	}

	public override bool Passes(string filter) => true;

	public override void UpdateTheme()
	{
		base.UpdateTheme();

		var theme = ThemeRegistry.ActiveTheme;
		_header.TextColor = theme.PromptInputGroupTextColor;
		// Theme colours replace the white background set in the constructor.
		Content.BackgroundColor = theme.PromptInputGroupColor;
	}
}
