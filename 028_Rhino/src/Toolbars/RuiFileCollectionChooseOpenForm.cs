/*
 * A modal dialog that lists the files of one collection, either the session's toolbar files or its
 * macro libraries, and hands back the one the user picks. ChooseOpenCollection builds the form
 * over the collection the flag selects, shows it, and reads the selection only when OK closes it.
 * The Open button asks for a file name, loads it through that same collection, and then lists and
 * selects it.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Rhino.UI;
using RhinoWindows;

namespace Toolbars
{
  /// <summary>Chooses one of the open toolbar files (or macro libraries), or opens another one to choose.</summary>
  class RuiFileCollectionChooseOpenForm : Form
  {
    readonly RuiFileCollection m_files;
    readonly ListBox m_list = new ListBox { Name = "listFiles", Dock = DockStyle.Fill, IntegralHeight = false };

    RuiFileCollectionChooseOpenForm(string title, RuiFileCollection files)
    {
      // This is the session's own collection, so a file opened from this dialog stays open after
      // the dialog closes.
      m_files = files;
      // A null or empty title falls back to a localized default.
      Text = string.IsNullOrEmpty(title) ? Localization.LocalizeString("Toolbar Files", 402) : title;
      StartPosition = FormStartPosition.CenterParent;
      ShowInTaskbar = false;
      MinimizeBox = MaximizeBox = false;
      ClientSize = new System.Drawing.Size(360, 240);
      var open = new Button { Name = "buttonOpen", Text = Localization.LocalizeString("Open...", 403), AutoSize = true };
      var ok = new Button { Name = "buttonOK", Text = Localization.LocalizeString("OK", 404), DialogResult = DialogResult.OK, AutoSize = true };
      var cancel = new Button { Name = "buttonCancel", Text = Localization.LocalizeString("Cancel", 405), DialogResult = DialogResult.Cancel, AutoSize = true };
      open.Click += (sender, e) => OpenFile();
      var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
      // With right-to-left flow the first control added sits at the right edge, so the row reads
      // Open, OK, Cancel from left to right.
      buttons.Controls.AddRange(new Control[] { cancel, ok, open });
      Controls.Add(m_list);
      Controls.Add(buttons);
      AcceptButton = ok;
      CancelButton = cancel;
      // The items are the file objects themselves, so SelectedFile can cast the selection straight
      // back.
      m_list.Items.AddRange(m_files.Cast<object>().ToArray());
      if (m_list.Items.Count > 0)
        m_list.SelectedIndex = 0;
    }

    /// <summary>The file chosen; null when none is.</summary>
    RuiFile SelectedFile => m_list.SelectedItem as RuiFile;

    void OpenFile()
    {
      if (RuiFile.GetRuiFileName(true, this, true, string.Empty, out var fileName) != Rhino.Commands.Result.Success)
        return;
      // With allowDuplicate false, a file that is already open yields its existing index, and a
      // failed read yields -1, for which File gives null.
      var file = m_files.File(m_files.LoadFile(fileName, true, true, false));
      if (file == null)
        return;
      // A file that was already open is already in the list, so it is not added a second time.
      if (!m_list.Items.Contains(file))
        m_list.Items.Add(file);
      m_list.SelectedItem = file;
    }

    /// <summary>Shows the chooser; with OK, file is the file chosen (null when there was none to choose).</summary>
    public static DialogResult ChooseOpenCollection(IWin32Window owner, string title, bool libraryFiles, out RuiFile file)
    {
      using (var form = new RuiFileCollectionChooseOpenForm(title, libraryFiles ? RuiEnvironment.LibraryFileCollection : RuiEnvironment.FileCollection))
      {
        var result = form.ShowDialog(owner ?? RhinoWinApp.MainWindow);
        // Any result other than OK gives null, even when a row was selected.
        file = result == DialogResult.OK ? form.SelectedFile : null;
        return result;
      }
    }
  }
}
