/*
 * Modal dialog asking whether to edit a linked block definition by launching another copy of Rhino
 * on the linked file, or to edit the embedded definition, which unlinks it. ShowForm builds the
 * dialog for a document and definition, shows it, and reports the choice through an out flag. The
 * two grouped radio buttons keep EditLinkedFile in step with the linked button.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.UI;
using Rhino.UI.Controls;
using Rhino.UI.Forms;

namespace BlockEdit.UI
{
  class EditLinkedAndEmbeddedForm : CommandDialog
  {
    private readonly RadioButton m_linkedRadio;
    private readonly RadioButton m_embeddedRadio;

    private EditLinkedAndEmbeddedForm(RhinoDoc doc, InstanceDefinition instanceDefinition)
    {
      this.UseRhinoStyle();
      Title = Localization.LocalizeString("Block Edit", 56);
      Resizable = false;
      SavePosition = false;
      ShowInTaskbar = false;

      // Trim() runs before the emptiness test, so a source archive of only spaces counts as not
      // linked.
      var sourceArchive = instanceDefinition.SourceArchive.Trim();
      // Decides both which radio starts checked and whether the linked choice is offered at all.
      EditLinkedFile = !string.IsNullOrEmpty(sourceArchive);

      var enableLinked = true;
      string filename = null;
      string txt;
      string file;
      if (EditLinkedFile)
      {
        enableLinked = true;
        // If doc.FindFile cannot resolve the stored path, the text warns that the user will have
        // to browse, and the stored path is shown instead of a resolved one.
        filename = doc.FindFile(sourceArchive);
        if (string.IsNullOrEmpty(filename))
        {
          txt = Localization.LocalizeString("Linked file not found. You will be prompted to browse for the file:", 57);
          file = sourceArchive;
        }
        else
        {
          txt = Localization.LocalizeString("Linked file to edit:", 58);
          file = filename;
        }
      }
      else
      {
        // Without a source archive the linked radio is disabled and unchecked, so only the
        // embedded option can be picked.
        enableLinked = false;
        txt = Localization.LocalizeString("Linked file name is empty.", 64);
        file = null;
      }

      var label = new Label { Text = Localization.LocalizeString("Edit linked and embedded block definition.", 78) };
      const int padding = 5;

      m_linkedRadio = new RadioButton { Text = "", Checked = EditLinkedFile, Enabled = enableLinked };
      m_linkedRadio.CheckedChanged += OnRadioCheckedChanged;

      var left = new TableLayout { Padding = padding, Spacing = new Size(0, 2) };
      left.Rows.Add(new TableRow(new TableCell(m_linkedRadio, false), new TableCell(new Label { Text = Localization.LocalizeString("Launch another copy of Rhino to edit the linked file.", 59) }, true)));
      left.Rows.Add(new TableRow(new TableCell(new Label(), false), new TableCell(new Label { Text = txt }, false)));
      var msg = new Label { Text = file };
      // The path row is added only when there is a path, so the unlinked case shows just the
      // message.
      if (!string.IsNullOrEmpty(msg.Text))
        left.Rows.Add(new TableRow(new TableCell(new Label(), false), new TableCell(msg, false)));

      // Passing m_linkedRadio as the controller puts both buttons in one group, so checking one
      // clears the other.
      m_embeddedRadio = new RadioButton(m_linkedRadio) { Text = "", Checked = !EditLinkedFile };
      m_embeddedRadio.CheckedChanged += OnRadioCheckedChanged;

      var right = new TableLayout { Padding = padding, Spacing = new Size(0, 2) };
      right.Rows.Add(new TableRow(new TableCell(m_embeddedRadio, false), new TableCell(new Label { Text = Localization.LocalizeString("Edit the embedded block definition.", 60) }, true)));
      right.Rows.Add(new TableRow(new TableCell(new Label(), false), new TableCell(new Label { Text = Localization.LocalizeString("This will permanently unlink the block definition from the linked file.", 61) })));

      var layout = new RhinoDialogTableLayout();
      layout.Rows.Add(new TableRow(new TableCell(label)));
      layout.Rows.Add(null);

      var radioButtonLayout = new TableLayout();
      radioButtonLayout.Rows.Add(new TableRow(left));
      radioButtonLayout.Rows.Add(new TableRow(right));
      layout.Rows.Add(radioButtonLayout);
      Content = layout;
    }

    /// <summary>
    /// The initial true is always overwritten in the constructor from the source archive.
    /// </summary>
    public bool EditLinkedFile { get; private set; } = true;


    public static Result ShowForm(Window parent, RhinoDoc doc, InstanceDefinition instanceDefinition, out bool editLinkedFile)
    {
      // On null input it returns Failure with the flag still true. After the dialog is shown, the
      // flag is true only if the result is Success and the linked radio is chosen.
      editLinkedFile = true;
      if (doc == null || instanceDefinition == null)
        return Result.Failure;

      using var dialog = new EditLinkedAndEmbeddedForm(doc, instanceDefinition);
      // Falls back to Rhino's main window when no parent is given.
      var rc = dialog.ShowModal(parent ?? RhinoEtoApp.MainWindow);
      editLinkedFile = rc == Result.Success && dialog.EditLinkedFile;
      return rc;
    }

    /// <summary>
    /// Both radios share this handler; reading the linked button alone is enough because they are
    /// grouped.
    /// </summary>
    private void OnRadioCheckedChanged(object sender, System.EventArgs e)
    {
      EditLinkedFile = m_linkedRadio.Checked;
    }
  }
}
