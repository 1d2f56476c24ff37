/*
 * Fits the inherited change-directory flow to the Explorer panel. Its overrides build the Eto
 * context menu (create it, add a button for a new location, add one button per site, add
 * separators, then show it) and supply the recent-paths list, the site aspect, the theme and the
 * prompt text that flow uses. Execute runs the inherited flow first and then makes the Explorer
 * tray visible.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Eto.Forms;

using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Storage;

using RhinoCodeEditor.UI;
using RhinoCodeEditor.Aspects;

using Eto.Drawing;
using IMainEditor = RhinoCodeEditor.Aspects.IMainEditor;

namespace RhinoCodeEditor.Commands.Main;

/// <summary>
/// Command to change directory using the Explorer aspect.
/// </summary>
[CommandIdentity("editor.explorerChangeDir")]
public class ExplorerChangeDirectoryCommand<TEditor> : SiteChangeDirectoryCommand<
	TEditor, Window, ContextMenu>
	where TEditor : IMainEditor
{
	/// <summary>
	/// Gets the open uri title string.
	/// </summary>
	protected string m_openPathTitle;

	/// <summary>
	/// Gets the open uri tooltip string.
	/// </summary>
	protected string m_openPathDesc;

	/// <summary>
	/// Initializes a new instance of the <see cref="ExplorerChangeDirectoryCommand{TEditor}"/> class.
	/// </summary>
	public ExplorerChangeDirectoryCommand()
	{
		// Both strings keep a {0} placeholder that AppendOpenButton fills with the normalized
		// path, so "Open {0}" becomes "Open " followed by that path.
		m_openPathTitle = "Open {0}".Localize();
		m_openPathDesc = "Open and explore scripts at {0}".Localize();
		this.Title = "Open Directory".Localize();
		// GetActionTitle returns this same localized text.
		LongTitle = "Open Directory (Explorer)".Localize();
		Description = "Open and explore directory of scripts".Localize();
	}

	/// <inheritdoc/>
	public override async Task Execute(Window parent, CancellationToken token)
	{
		// The browser tray is switched only after the inherited flow completes; if that flow
		// throws, the panel state is left unchanged.
		await base.Execute(parent, token);

		m_editor.CurrentBrowser = BrowserTray.Explorer;
		m_editor.ShowBrowser = true;
	}

	/// <inheritdoc/>
	protected override ContextMenu CreateMenu()
	{
		return new ContextMenu();
	}

	/// <inheritdoc/>
	protected override void AppendOpenNewButton(ContextMenu menu, Action onClick)
	{
		ButtonMenuItem s = new()
		{
			Text = Title,
			ToolTip = Description
		};

		s.Click += (s, e) => onClick();

		// The null-conditional with ?? false means a missing theme, or a theme without an icon for
		// this command, leaves the item without an image instead of throwing.
		if (m_editor.Theme?.TryGetIcon(this, out Eto.Drawing.Icon icon, IconStyle.Default, IconSize.Compact) ?? false)
		{
			s.Image = icon;
		}

		menu.Items.Add(s);
	}

	/// <inheritdoc/>
	protected override void AppendOpenButton(
		ContextMenu menu,
		bool enabled,
		IStorageSite a,
		Uri uri,
		Action onClick)
	{
		// The path is normalized once and reused for both the item text and the tooltip.
		string path = uri.ToNormPath();
		ButtonMenuItem s = new()
		{
			Text = string.Format(m_openPathTitle, path),
			ToolTip = string.Format(m_openPathDesc, path),
			Enabled = enabled
		};

		// This lookup passes only the folder icon key, unlike the compact-size lookup used for the
		// new-location button.
		if (m_editor.Theme?.TryGetIcon(Icons.Folder, out Icon icon) ?? false)
		{
			s.Image = icon;
		}

		s.Click += (s, e) => onClick();
		menu.Items.Add(s);
	}

	/// <inheritdoc/>
	protected override void AppendSeparator(ContextMenu menu)
	{
		menu.Items.Add(new SeparatorMenuItem());
	}

	/// <inheritdoc/>
	protected override void ShowMenu(ContextMenu menu)
	{
		menu.Show();
	}

	/// <inheritdoc/>
	protected override IRecentPathsAspect GetRecentsAspect()
	{
		// Recent paths come from the Explorer's own list, kept separate from other recent-path
		// lists.
		return m_editor.Recents.Explorers;
	}

	/// <inheritdoc/>
	protected override ISiteAspect GetSiteAspect(TEditor editor)
	{
		return editor.Explorer;
	}

	/// <inheritdoc/>
	protected override StorageSiteTheme GetStorageSiteTheme()
	{
		// The theme comes from the shared registry service, while the clear and
		// change-to-current-code commands return the empty theme.
		return ThemeRegistry.Service.GetStorageSiteTheme();
	}

	/// <inheritdoc/>
	protected override string GetSiteOpenPrompt()
	{
		return "Select Directory".Localize();
	}

	/// <inheritdoc/>
	protected override string GetActionTitle()
	{
		return "Open Directory (Explorer)".Localize();
	}

	/// <inheritdoc/>
	protected override string GetErrorMessage()
	{
		return "Error Opening Directory".Localize();
	}
}
