/*
 * Modal options dialog for a single language: one LanguageOptionsPanel for the given identity,
 * sharing a tip card, above Restore Defaults, OK and Cancel buttons. The update and reset hooks
 * forward straight to the panel without waiting for the language to be ready. When the dialog
 * closes without being canceled, the shared options-changed notification is raised, and disposing
 * the dialog also disposes its tip card.
 */
using Eto.Drawing;
using Eto.Forms;

using RhinoCodeEditor.Components;
using RhinoCodeEditor.Extensions;
using RhinoCodeEditor.UI;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Registry;
using Rhino.UI;

using System.Threading.Tasks;

namespace RhinoCodeEditor.Editor.Dialogs
{
	internal class LanguageOptionsDialog : BaseOptionsDialog
	{
		protected readonly TipCard m_tipCard;
		protected readonly LanguageOptionsPanel m_options;


		// --------------------------------------
		// public methods
		// --------------------------------------
		public static void ShowDialog(RCE rce, LanguageIdentity identity)
		{
			using (LanguageOptionsDialog dlg = new LanguageOptionsDialog(rce, identity))
			{
				dlg.Theme = rce.Theme;
				dlg.ShowModal();

				if (!dlg.Canceled)
				{
					RCE.OnSharedOptionsChanged();
				}
			}
		}


		// --------------------------------------
		// constructor & UI handlers
		// --------------------------------------
		public LanguageOptionsDialog(RCE rce, LanguageIdentity identity) : base(rce)
		{
			// The localized format string receives the language name with its version, which gives
			// one title per language version.
			Title = string.Format(Localization.LocalizeString("{0} Options", 502), identity.GetNameWithVersion());
			Size = new Size(550, -1);

			m_tipCard = new(rce);
			m_tipCard.ThemeBinding.Bind(this, c => c.Theme);

			m_options = new(m_tipCard, identity);
			m_options.ThemeBinding.Bind(this, c => c.Theme);

			Content = new TableLayout()
			{
				Style = "dialogs.tableContent",
				Rows =
				{
					m_options,
					null, // Ensure that the button padding is honored at the bottom
					new StackLayout()
					{
						Style = "dialogs.horizRightStackLayout",
						Items = { m_restoreDefaultsbutton, null, m_okbutton, m_cancelbutton }
					}
				}
			};

			UpdateStyle(rce);
		}


		// --------------------------------------
		// template methods
		// --------------------------------------
		protected override Task UpdateOptions(RCE b) { m_options.UpdateOptions(); return Task.CompletedTask; }

		/// <summary>
		/// Reset likewise runs synchronously on the single panel.
		/// </summary>
		protected override Task ResetOptions(RCE b) { m_options.ResetOptions(); return Task.CompletedTask; }


		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The dialog created the tip card, so it disposes it here.
				m_tipCard.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
