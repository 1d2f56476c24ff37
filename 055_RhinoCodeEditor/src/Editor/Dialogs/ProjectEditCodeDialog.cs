/*
 * Modal dialog that hosts the editing widget supplied by a template edit context for one project
 * code item. The context's Edited event drives validation: a failed result shows its message as a
 * warning and disables OK, and a successful one clears the status bar and enables OK. Clicking OK
 * applies the edits to the context and submits the dialog. Edit returns true unless the dialog was
 * canceled, and it disposes the context once the modal loop ends.
 */
using Eto.Drawing;
using Eto.Forms;

using RhinoCodeEditor.Components;
using RhinoCodeEditor.Extensions;
using RhinoCodeEditor.UI;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Projects;
using Rhino.UI;

using System;

namespace RhinoCodeEditor.Editor.Dialogs
{
    internal sealed class ProjectEditCodeDialog : BaseRCEDialog
    {
        private readonly ITemplateEditContext _context;
        private readonly Button _okButton = new() { Text = Localization.LocalizeString("OK", 477), Style = "dialogs.button" };
        private readonly StatusBar _statusBar;

        // --------------------------------------
        // public methods
        // --------------------------------------
        public static bool Edit(RCE rce, IProject project, ProjectCode item)
        {
            // The context is built with the editor theme from the active options. The using block
            // disposes it after ShowModal returns, so edits must be applied while the dialog is
            // still open.
            using (var ctx = item.Edit<Control>(project, rce.ActiveOptions.GetEditorTheme()))
            {
                var dlg = new ProjectEditCodeDialog(rce, ctx);
                dlg.ShowModal();
                if (dlg.Canceled) return false;
                return true;
            }
        }


        // --------------------------------------
        // constructor & UI handlers
        // --------------------------------------
        private ProjectEditCodeDialog(RCE rce, ITemplateEditContext ctx) : base(rce)
        {
            _context = ctx;
            _statusBar = new StatusBar();

            // When the context has no title (null or empty), the title falls back to the localized
            // "Edit {0}" with the template's title.
            Title = string.IsNullOrEmpty(_context.Title) ? string.Format(Localization.LocalizeString("Edit {0}", 478), ctx.Template.Title) : _context.Title;

            // The minimum width is 350, and a height of 0 sets no minimum height.
            MinimumSize = new Size(350, 0);
            Content = new TableLayout()
            {
                Rows =
          {
            new TableLayout()
            {
              Style = "dialogs.tableContent",
              Rows =
              {
                new TableRow()
                {
                  // ScaleHeight lets the widget row take all spare vertical space, so the OK
                  // button stays at the bottom.
                  ScaleHeight = true,
                  Cells = { _context.GetWidget<Control>() }
                },
                new Panel()
                {
                  Height = Theme.LayoutSpacing
                },
                _okButton
              }
            },

            _statusBar
          }
            };

            _okButton.Click += OnOkClicked;
            _context.Edited += OnContextEdited;

            UpdateStyle(rce);

            // Runs validation once by hand, so the OK button and the status bar match the
            // context's initial result before any edit is made.
            OnContextEdited(_context);
            DefaultButton = _okButton;
        }

        public override void UpdateStyle(RCE rce) => _statusBar.UpdateTheme();

        /// <summary>
        /// Called on every Edited event, and once from the constructor; the result's success flag
        /// alone decides whether OK is enabled.
        /// </summary>
        private void OnContextEdited(IValidatedContext context)
        {
            if (context.Result.Success)
            {
                _statusBar.ClearCanvas();
                _okButton.Enabled = true;
            }
            else
            {
                _statusBar.ShowMessage(MessageKind.Warning, context.Result.Message);
                _okButton.Enabled = false;
            }
        }

        private void OnOkClicked(object sender, EventArgs e)
        {
            // Edits are applied before Submit closes the dialog, because Edit disposes the context
            // as soon as the modal loop ends.
            _context.ApplyEdits();
            Submit();
        }
    }
}
