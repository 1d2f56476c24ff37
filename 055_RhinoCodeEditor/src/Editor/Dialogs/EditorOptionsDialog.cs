/*
 * Builds the editor's modal options dialog: a General tab, then one tab per registered executable
 * language that has a text editor and passes the active language filter, all sharing one tip card
 * and one status bar. Switching to a language tab waits for that language to be ready and reports
 * progress on the status bar. The UpdateOptions override walks every options tab in order and
 * waits for each language tab's language to be ready before applying its options. The ResetOptions
 * override resets only the selected tab, and a close that is not canceled raises the shared
 * options-changed notification.
 */
using Eto.Drawing;
using Eto.Forms;

using RhinoCodeEditor.Components;
using RhinoCodeEditor.Editor.Controls;
using RhinoCodeEditor.Extensions;
using RhinoCodeEditor.Options;
using RhinoCodeEditor.Options.Settings;
using RhinoCodeEditor.UI;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Registry;
using Rhino.UI;

using System;
using System.Linq;
using System.Threading.Tasks;

namespace RhinoCodeEditor.Editor.Dialogs
{
  internal class EditorOptionsDialog : BaseOptionsDialog
  {
    protected readonly TipCard m_tipCard;
    protected readonly TabControl m_tabCtrl = new TabControl();
    protected readonly StatusBar m_statusBar;

    // --------------------------------------
    // public methods
    // --------------------------------------
    public static void ShowDialog(RCE rce)
    {
      // The using block disposes the dialog after the modal loop, and the Dispose override then
      // disposes the tip card.
      using (EditorOptionsDialog dlg = new EditorOptionsDialog(rce))
      {
        dlg.Theme = rce.Theme;
        dlg.ShowModal();

        // Listeners are notified only when the dialog was not canceled, so closing with Cancel
        // changes nothing.
        if (!dlg.Canceled)
        {
          RCE.OnSharedOptionsChanged();
        }
      }
    }


    // --------------------------------------
    // constructor & UI handlers
    // --------------------------------------
    private EditorOptionsDialog(RCE rce) : base(rce)
    {
      Title = Localization.LocalizeString("Options", 494);
      // The width is fixed at 550, and the height of -1 is left for the layout to size.
      Size = new Size(550, -1);

      Styles.Add<Button>("dialogs.pythonButton", ct =>
      {
        ct.Size = new Size(18, 18);
      });


      var buttons = new StackLayout()
      {
        Style = "dialogs.horizRightStackLayout",
        Padding = new Padding(10, 10),
        Items =
        {
          m_restoreDefaultsbutton,
          null,
          m_okbutton,
          m_cancelbutton,
        }
      };

      m_statusBar = new StatusBar();
      // The status bar's inspect action opens the logs through the model's command.
      m_statusBar.InspectCommand = rce.GetModel().Commands.OpenLogsCommand;
      m_statusBar.ThemeBinding.Bind(this, c => c.Theme);

      m_tipCard = new TipCard(rce);
      m_tipCard.ThemeBinding.Bind(this, c => c.Theme);
      m_tabCtrl.Pages.Add(new TabPageGeneral(rce, m_tipCard));

      // Tabs are grouped by taxon family, and inside a family the highest version comes first; for
      // example, versions 3 and 2 of one family show in the order 3, 2.
      foreach (var key in RhinoCode.Languages
        .QueryRegisteredExecutableWithTextEditor()
        .WherePasses(rce.ActiveState.LanguageSpec)
        .Select(e => e.Id)
        .OrderBy(i => i.Taxon.Family)
        .ThenByDescending(i => i.Version)
        )
      {
        var page = new TabPageLanguage(m_tipCard, key);
        page.ThemeBinding.Bind(this, c => c.Theme);
        m_tabCtrl.Pages.Add(page);
      }

      Content = new TableLayout
      {
        Rows =
        {
          new TableRow()
          {
            ScaleHeight = true,

            Cells = { new Panel()
            {
              Padding = new Padding(10, 10),
              Content = m_tabCtrl
            }}
          },

          buttons, m_statusBar
        },
      };


      UpdateStyle(rce);

      // The handler digs into the selected page's content and acts only when the first cell of the
      // first row of a TableLayout holds a LanguageOptionsPanel. Any other page shape is skipped
      // without a message.
      m_tabCtrl.SelectedIndexChanged += async (s, e) =>
      {
        if (m_tabCtrl.SelectedPage.Content is TableLayout tableLayout &&
          tableLayout.Rows.FirstOrDefault() is TableRow row &&
          row.Cells.FirstOrDefault() is TableCell cell &&
          cell.Control is LanguageOptionsPanel lop)
        {
          var responder = new StatusBoardLanguageStatusResponder(m_statusBar.Messages, lop.LanguageSpec);
          await rce.GetModel().Prompts.WaitLanguageReadyAsync(lop.LanguageSpec, responder);
        }
      };
    }


    protected override async Task UpdateOptions(RCE rce)
    {
      // Only pages that implement IEditorOptionsTab are updated. The awaits run one after another,
      // so a language tab's options are applied only after its language reports ready.
      foreach (var page in m_tabCtrl.Pages.OfType<IEditorOptionsTab>())
      {
        if (page is TabPageLanguage langPage)
        {
          var responder = new StatusBoardLanguageStatusResponder(m_statusBar.Messages, langPage.LanguageId);
          await rce.GetModel().Prompts.WaitLanguageReadyAsync(langPage.LanguageId, responder);
        }

        page.UpdateOptions();
      }
    }


    protected override Task ResetOptions(RCE rce)
    {
      // Restore Defaults affects just the tab being shown; other tabs keep their current values.
      if (m_tabCtrl.SelectedPage is IEditorOptionsTab ocp)
        ocp.ResetOptions();

      return Task.CompletedTask;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // The tip card is created by this dialog, so it is disposed here before the base disposal.
        m_tipCard.Dispose();
      }
      base.Dispose(disposing);
    }
  }
}
