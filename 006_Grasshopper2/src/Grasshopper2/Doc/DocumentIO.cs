using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Eto.Forms;
using Eto.Drawing;
using Grasshopper2.Components;
using Grasshopper2.Components.Standard;
using Grasshopper2.Diagnostics;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Extensions;
using Grasshopper2.Framework;
using Grasshopper2.Interop;
using Grasshopper2.Parameters;
using Grasshopper2.SpecialObjects;
using Grasshopper2.UI;
using Grasshopper2.UI.ErrorFeedback;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using GrasshopperIO.DataBase;
using Rhino.Runtime;

namespace Grasshopper2.Doc
{
  /// <summary>
  /// Used to save/load and copy/paste <see cref="Document"/>s.
  /// </summary>
  public sealed class DocumentIO
  {
    #region Constructors

    public DocumentIO(Document document = null, bool trackFiles = true, bool reportErrors = true, bool retainRoot = false, bool resolvePlugins = true)
    {
      Document = document;
      TrackFiles = trackFiles;
      RetainRoot = retainRoot;
      ReportErrors = reportErrors;
      ResolvePlugins = resolvePlugins;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the document being managed.
    /// This can be empty in the case of <see cref="Document.NewEmptyDocument()"/> or null if manipulating clipboard objects.
    /// </summary>
    public Document Document { get; private set; }

    /// <summary>
    /// If <see cref="RetainRoot"/> is set to true, this property will be set during operations.
    /// If <see cref="RetainRoot"/> is false, this property will always report null.
    /// </summary>
    public Node DocumentRoot { get; private set; }

    /// <summary>
    /// Gets or sets window used for parenting dialogs.
    /// </summary>
    public Window Window { get; set; }

    /// <summary>
    /// Gets whether file name tracking should take place.
    /// </summary>
    public bool TrackFiles { get; }

    /// <summary>
    /// Gets whether errors should trigger a UI feedback mechanism.
    /// </summary>
    public bool ReportErrors { get; }

    /// <summary>
    /// Gets whether the resulting document root should be retained after each operation (see <see cref="Document"/>).
    /// </summary>
    public bool RetainRoot { get; }

    /// <summary>
    /// Gets whether plugin resolution should be interactive. When true, after a load the user is shown a dialog
    /// listing the missing plugins. When false, missing plugins are still reported but never acted upon.
    /// </summary>
    public bool ResolvePlugins { get; }

    /// <summary>
    /// Gets or sets the compression used when saving archives.
    /// </summary>
    public GrasshopperIO.DataBase.Compression Compression { get; set; } = GrasshopperIO.DataBase.Compression.Fast;

    #endregion

    #region File paths

    /// <summary>
    /// Where the <see cref="Document"/> is loaded from. Imagine that we were loading from
    /// "C:\MyFiles\theDefinition.ghx". Now imagine there is a "theDefinition.ghdata" file in
    /// the same directory. Clearly the directory which should contain it is the one we are loading
    /// from ("C:\MyFiles"), so with this information the load dialog can go to the right place, and
    /// similarly the load has all the information it needs to look in the right place.
    /// </summary>
    public string RootFolder { get; set; }

    #endregion

    #region File extensions

    public const string G2ZipExtension = ".ghz";
    public const string G2SmlExtension = ".sml";
    public const string G2BackupExtension = ".ghbackup";
    public const string G2AutoSaveExtension = ".ghautosave";
    public const string G1BinaryExtension = ".gh";
    public const string G1XmlExtension = ".ghx";
    public const string G1DataExtension = ".ghdata";

    #endregion

    #region Snippets

    /// <summary>
    /// Recursively removes persistent data from parameters whose sources are also in the document.
    /// </summary>
    internal static int StripForSpec(Document doc)
    {
      // Free parameters and component inputs are collected first, and stripping happens after the
      // whole list is built, so inner documents are processed before this level.
      var parameters = new List<IParameter>();
      int count = 0;
      foreach (var obj in doc.Objects.Forwards)
      {
        if (obj is IParameter parameter)
          parameters.Add(parameter);
        else if (obj is Component comp)
          parameters.AddRange(comp.Parameters.Inputs);

        if (obj is Cluster cluster)
        {
          // Undo is cleared only for clusters, so stripped data cannot be brought back through
          // their undo stack.
          cluster.InnerDocument.Undo.Clear();
          count += StripForSpec(cluster.InnerDocument);
        }
        else if (obj is Chain chain)
        {
          count += StripForSpec(chain.InnerDocument);
        }
      }

      int inputStrips = 0;
      foreach (var p in parameters)
      {
        if (p.PersistentDataWeak == null || p.PersistentDataWeak.PathCount == 0)
          continue;

        // Data is removed only when at least one wire source resolves inside this same document;
        // wires to outside sources keep their persistent data.
        bool sourceInDoc = p.Inputs.Forwards.Any(id => doc.Objects.FindParameter(id) != null);

        if (sourceInDoc)
        {
          p.PersistentDataWeak = null;
          inputStrips++;
        }
      }
      // The document is marked modified only if something at this level was stripped; the counts
      // from nested documents are added to the total but do not modify this document.
      if (inputStrips > 0)
        doc.Modify();
      return count + inputStrips;
    }

    public const string ClipboardDocumentType = "GH2DOC";

    #endregion

    #region Save

    /// <summary>
    /// Show a file save dialog for the current <see cref="Document"/> and save to it.
    /// </summary>
    /// <param name="contents">What to include.</param>
    public bool Save(FileContents contents = FileContents.All)
    {
      if (!AllowOverwrite())
        return false;

      string path = Document.File.Path;
      if (string.IsNullOrEmpty(path))
      {
        path = ShowSaveDialog("Save '" + Document.File.DisplayText + "'", RootFolder);
      }
      else
      {
        // The document already has a path, however we need to be careful. We should not
        // presume the authority of the directory that contains the document, it might not
        // exist! We must react gracefully to this eventuality by popping a second save dialog.
        var dir = new DirectoryInfo(Path.GetDirectoryName(path));
        // When the saved folder no longer exists, the user confirms, and the dialog then starts
        // from the nearest existing ancestor, or the desktop if none exists, keeping the original
        // file name.
        if (!dir.Exists)
        {
          // The directory doesn't exist! Inform the user, and use the first existing
          // directory higher up the tree as a starting point for the second save dialog.
          if (MessageBox.Show("The folder in which this file is saved no longer exists, you must pick a new location.", "File Save Problem", MessageBoxButtons.OKCancel, MessageBoxType.Information) != DialogResult.Ok)
            return false;

          do
          {
            dir = dir.Parent;
          }
          while (dir != null && !dir.Exists);

          // If nothing exists, the parent of C:\ will eventually be null and crash us ...
          if (dir == null)
            dir = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));

          // Show the File Save dialog a second time.
          path = ShowSaveDialog("Resave '" + Document.File.DisplayText + "'", Path.Combine(dir.FullName, Path.GetFileName(path)));
        }
      }
      // A cancelled dialog returns null, which the Save overload below turns into false.
      return Save(path, contents);
    }

    /// <summary>
    /// Show a file save dialog for the current <see cref="Document"/> and save to it.
    /// </summary>
    /// <param name="contents"></param>
    /// <returns></returns>
    public bool SaveAs(FileContents contents = FileContents.All)
    {
      string path = ShowSaveDialog("Save As '" + Document.File.DisplayText + "'", null);
      return Save(path, contents);
    }

    /// <summary>
    /// Show a file save dialog for the current <see cref="Document"/> and save a copy to it.
    /// </summary>
    /// <param name="contents"></param>
    /// <returns></returns>
    public bool SaveCopy(FileContents contents = FileContents.All)
    {
      string path = ShowSaveDialog("Save a Copy '" + Document.File.DisplayText + "'", null);
      return SaveCopy(path, contents);
    }

    /// <summary>
    /// Show a file save dialog for the current <see cref="Document"/> and export to it.
    /// </summary>
    /// <param name="contents"></param>
    /// <returns></returns>
    public bool Export(FileContents contents = FileContents.All)
    {
      string path = ShowExportDialog("Export '" + Document.File.DisplayText + "'", null);
      return Export(path, contents);
    }

    /// <summary>
    /// Show the snippet dialog and, on OK, package the document into the user
    /// snippet folder under the chosen name and section.
    /// </summary>
    public bool SaveSnippet()
    {
      if (!ShowSnippetDialog(out var section, out var name, out var info, out var iconPath))
        return false;

      // The snippet notes overwrite the document's own notes, which is why WriteUserNotes stores
      // them in the archive too.
      Document.Notes = info;
      // The trimmed name has already been checked against invalid file name characters in the
      // dialog, so it can be used directly as a file name.
      string path = Path.Combine(Folders.UserSnippetsFolder, name + G2ZipExtension);

      try
      {
        // The snippet is saved as the small content set without a backup, and the extra snippet
        // entries are added before the write.
        if (!DocumentToGhzFile(path, FileContents.Small, BackupMethod.None, null, archive =>
        {
          AddSnippetFilesToArchive(archive, name, info, section, iconPath);
        }))
        {
          return false;
        }
      }
      catch (Exception ex)
      {
        Logger.Add(ex, "DocumentIO.SaveSnippet()");
        if (ReportErrors)
          ShowSaveError(ex);
        else
          throw;
        // Reached only when reporting is on; otherwise the exception has already been rethrown.
        return false;
      }
      return true;
    }

    /// <summary>
    /// Writes the snippet's name, description, section and (if available) custom icon as loose entries into the archive.
    /// </summary>
    private static void AddSnippetFilesToArchive(Archive archive, string name, string info, string section, string icon)
    {
      if (!string.IsNullOrWhiteSpace(name))
        archive.AddText("SnippetName.txt", name);
      if (!string.IsNullOrWhiteSpace(info))
        archive.AddText("SnippetInfo.txt", info);
      if (!string.IsNullOrWhiteSpace(section))
        archive.AddText("SnippetSection.txt", section);

      // A missing or unreadable icon is not an error; the snippet is saved without it.
      if (string.IsNullOrEmpty(icon) || !File.Exists(icon))
        return;

      try
      {
        var data = File.ReadAllBytes(icon);
        if (data.IsNullOrEmpty())
          return;

        // Store the icon under a fixed name, keeping the original extension.
        string ext = Path.GetExtension(icon).ToLowerInvariant();
        // Files without an extension are skipped, because the stored name needs the extension to
        // tell the image format.
        if (!string.IsNullOrEmpty(ext))
          archive.AddData("SnippetIcon" + ext, data);
      }
      catch (Exception ex)
      {
        Logger.Add(ex, "DocumentIO.AddSnippetFilesToArchive() reading icon");
      }
    }

    private bool ShowSnippetDialog(out string section, out string name, out string notes, out string iconPath)
    {
      section = string.Empty;
      name = string.Empty;
      notes = string.Empty;
      iconPath = null;

      var form = new Dialog<bool> { Title = "Create Snippet", ShowInTaskbar = false, Minimizable = false, Maximizable = false, Size = new Size(240, 340), MinimumSize = new Size(200, 300), Resizable = true };

      var sectionLabel = new Label { Text = "Section and Name", VerticalAlignment = VerticalAlignment.Center };
      var sectionBox = new TextBox { Text = "User", PlaceholderText = "Snippet Section", ToolTip = "The panel under which this snippet will appear." };
      // The prefilled name is the file name when the document has a path, otherwise the fallback
      // name, otherwise empty. An empty name keeps Save disabled.
      var snippetName = this.Document.File.HasPath ? this.Document.File.FileName : this.Document.File.FallbackName ?? string.Empty;
      var nameBox = new TextBox { Text = snippetName, PlaceholderText = "Name", ToolTip = "The name under which this snippet will be stored." };

      var nameRow = new StackLayout
      {
        Padding = 0,
        Spacing = 5,
        Orientation = Orientation.Horizontal,
        HorizontalContentAlignment = HorizontalAlignment.Stretch,
      };
      nameRow.Items.Add(new StackLayoutItem(sectionBox, expand: true));
      nameRow.Items.Add(new StackLayoutItem(nameBox, expand: true));

      var notesLabel = new Label { Text = "Notes, Tooltip", VerticalAlignment = VerticalAlignment.Center };
      var notesBox = new TextArea
      {
        Text = this.Document.Notes,
        AcceptsReturn = true,
        AcceptsTab = false,
        SpellCheck = true,
        ToolTip = "Optional notes that describe this snippet.",
      };

      IIcon snippetIcon = null;
      string snippetIconPath = null;
      Drawable iconDrawable = null;
      string lastIconFolder = null;

      iconDrawable = new Drawable { Size = new Size(48, 48) };
      iconDrawable.Paint += (_, e) =>
      {
        Color background = Grasshopper2.Eto.Drawing.OsColours.WindowBackground;
        e.Graphics.Clear(background);

        if (snippetIcon == null)
        {
          using (var pen = new Pen(SystemColors.ControlText, 1.0f))
          {
            pen.SetDash(new float[] { 2.0f, 2.0f });
            e.Graphics.DrawRectangle(pen, new Rectangle(0, 0, iconDrawable.Width - 1, iconDrawable.Height - 1));
          }
          return;
        }

        var ctx = Grasshopper2.Eto.Drawing.Context.CreateFromGraphics(e.Graphics, background);
        Rectangle rect = new Rectangle(0, 0, iconDrawable.Width, iconDrawable.Height);
        var iconCtx = new IconContext(ctx, rect, background);
        snippetIcon.Draw(iconCtx);
      };

      var loadIconButton = new Button { Text = "Load Icon…", ToolTip = "Load a *.ghicon file to use as the snippet icon." };
      loadIconButton.Click += (_, __) =>
      {
        var dlg = new OpenFileDialog { Title = "Load snippet icon" };
        if (!string.IsNullOrWhiteSpace(lastIconFolder))
          dlg.Directory = new Uri(lastIconFolder);
        dlg.Filters.Add(new FileFilter("Grasshopper Icons", ".ghicon"));

        if (dlg.ShowDialog(form) != DialogResult.Ok)
          return;

        string path = dlg.FileName;
        if (!File.Exists(path))
          return;

        try
        {
          var icon = AbstractIcon.FromFile(path);
          if (icon == null)
            return;

          snippetIcon = icon;
          snippetIconPath = path;
          lastIconFolder = Path.GetDirectoryName(path);
          iconDrawable.Invalidate();
        }
        catch (Exception ex)
        {
          Logger.Add(ex, "DocumentIO.ShowSnippetDialog() loading icon");
        }
      };

      var iconRow = new StackLayout
      {
        Padding = 0,
        Spacing = 10,
        Orientation = Orientation.Horizontal,
        VerticalContentAlignment = VerticalAlignment.Center,
      };
      iconRow.Items.Add(new StackLayoutItem(iconDrawable, expand: false));
      iconRow.Items.Add(new StackLayoutItem(loadIconButton, expand: false));

      var saveButton = new Button { Text = "Save" };
      void UpdateStateAndButton()
      {
        string trimmed = nameBox.Text?.Trim() ?? string.Empty;
        // The button reads "Replace" when a snippet with the trimmed name already exists, to warn
        // that saving will overwrite it.
        bool exists = !string.IsNullOrEmpty(trimmed)
          && File.Exists(Path.Combine(Folders.UserSnippetsFolder, trimmed + G2ZipExtension));
        saveButton.Text = exists ? "Replace" : "Save";
        saveButton.Enabled = !string.IsNullOrEmpty(trimmed);
      }

      UpdateStateAndButton();
      nameBox.TextChanged += (_, __) => UpdateStateAndButton();

      saveButton.Click += (_, __) =>
      {
        string trimmed = nameBox.Text?.Trim() ?? string.Empty;
        if (string.IsNullOrEmpty(trimmed))
          return;

        // Validation happens on click rather than while typing, so the dialog stays open and the
        // name is kept for editing.
        foreach (char c in Path.GetInvalidFileNameChars())
        {
          if (trimmed.IndexOf(c) >= 0)
          {
            MessageBox.Show(form, $"The name contains an invalid character: '{c}'.", "Invalid Name", MessageBoxType.Warning);
            return;
          }
        }
        form.Close(true);
      };

      var cancelButton = new Button { Text = "Cancel" };
      cancelButton.Click += (_, __) => form.Close(false);

      var buttonsOrder = new StackLayout
      {
        Padding = 0,
        Spacing = 10,
        Orientation = Orientation.Horizontal,
        HorizontalContentAlignment = HorizontalAlignment.Right,
      };
      // A null expanding item pushes the buttons to the right edge.
      buttonsOrder.Items.Add(new StackLayoutItem(null, expand: true));
      // Button order follows the platform: Cancel before Save on macOS, Save first elsewhere.
      if (HostUtils.RunningOnOSX)
      {
        buttonsOrder.Items.Add(new StackLayoutItem(cancelButton, expand: false));
        buttonsOrder.Items.Add(new StackLayoutItem(saveButton, expand: false));
      }
      else
      {
        buttonsOrder.Items.Add(new StackLayoutItem(saveButton, expand: false));
        buttonsOrder.Items.Add(new StackLayoutItem(cancelButton, expand: false));
      }

      var layout = new StackLayout { Padding = 10, Spacing = 6, Orientation = Orientation.Vertical, HorizontalContentAlignment = HorizontalAlignment.Stretch };
      layout.Items.Add(new StackLayoutItem(sectionLabel));
      layout.Items.Add(new StackLayoutItem(nameRow));
      layout.Items.Add(new StackLayoutItem(notesLabel));
      layout.Items.Add(new StackLayoutItem(notesBox, expand: true));
      layout.Items.Add(new StackLayoutItem(iconRow));
      layout.Items.Add(new StackLayoutItem(buttonsOrder));
      form.Content = layout;
      form.DefaultButton = saveButton;
      form.AbortButton = cancelButton;

      if (!form.ShowModal())
        return false;

      section = sectionBox.Text?.Trim() ?? string.Empty;
      name = nameBox.Text?.Trim() ?? string.Empty;
      notes = notesBox.Text ?? string.Empty;
      iconPath = snippetIconPath;
      return true;
    }

    public bool Save(string path, FileContents contents = FileContents.All)
    {
      // Save is SaveCopy followed by adopting the path, so a failed write leaves the document's
      // path and modified state untouched.
      if (!SaveCopy(path, contents))
        return false;

      // An autosave is deleted only for a document that had no path before this save; once saved,
      // the path is replaced and the modified flag cleared.
      if (!Document.File.HasPath)
        Document.File.DeleteAutoSaveFile();
      Document.File.Path = path;
      Document.Unmodify();
      return true;
    }

    /// <summary>
    /// Save a copy of the current <see cref="Document"/>.
    /// </summary>
    public bool SaveCopy(string path, FileContents contents = FileContents.All, BackupMethod method = BackupMethod.Default, string stampFormat = null)
    {
      if (string.IsNullOrEmpty(path))
        return false;

      try
      {
        bool saved = DocumentToGhzFile(path, contents, method, stampFormat);

        // Non-short-circuit &, but both operands are plain bools, so the result is the same as &&.
        if (TrackFiles & saved)
          RecentFiles.AddFile(path, RecentFiles.State.Modified);
        return saved;
      }
      catch (Exception ex)
      {
        Logger.Add(ex, "DocumentIO.SaveCopy()");
        if (ReportErrors)
        {
          ShowSaveError(ex);
          return false;
        }
        // Rethrows only when reporting is off; with reporting on, the user sees the dialog and
        // false is returned.
        throw;
      }
    }

    /// <summary>
    /// Export the current <see cref="Document"/>.
    /// </summary>
    public bool Export(string path, FileContents contents = FileContents.All)
    {
      if (string.IsNullOrEmpty(path))
        return false;

      try
      {
        string ext = Path.GetExtension(path).ToLowerInvariant();
        if (ext == G2SmlExtension)
          return DocumentToSmlFile(path, contents);

        // Only .sml can be exported; any other extension ends up in the error path below.
        throw new Exception("Unknown file extension: " + ext);
      }
      catch (Exception ex)
      {
        Logger.Add(ex, "DocumentIO.Export()");
        if (ReportErrors)
        {
          ShowSaveError(ex);
          return false;
        }
        throw;
      }
    }

    /// <summary>
    /// Invoke a file save dialog.
    /// </summary>
    /// <returns>Selected file path, or null if the user clicked Cancel.</returns>
    public string ShowSaveDialog(string title, string pathHint)
    {
      var parent = Window ?? Editor.ThisOrRhino;

      var dlg = new SaveFileDialog();
      dlg.Filters.Add(new FileFilter("Grasshopper 2", G2ZipExtension));
      dlg.Title = title ?? "Save a Grasshopper file";
      // Hint rules: empty means the fallback name is used; an absolute path ending in a separator
      // means a starting directory; anything else is taken as a file name.
      if (string.IsNullOrWhiteSpace(pathHint))
        dlg.FileName = Document.File.FallbackName;
      else if (pathHint.Last() == Path.DirectorySeparatorChar && Uri.TryCreate(pathHint, UriKind.Absolute, out var uri))
        dlg.Directory = uri;
      else
        dlg.FileName = pathHint;

      if (dlg.Show(null) == DialogResult.Ok)
      {
        Logger.Add(Grasshopper2.Diagnostics.Level.Info, "Save dialog successfully completed for '" + dlg.FileName + "'");
        return dlg.FileName;
      }
      return null;
    }

    /// <summary>
    /// Invoke a file save dialog.
    /// </summary>
    /// <returns>Filepath of selected file, or null if the user clicked Cancel.</returns>
    public string ShowExportDialog(string title, string pathHint)
    {
      var parent = Window ?? Editor.ThisOrRhino;

      var dlg = new SaveFileDialog { Title = title ?? "Export a Grasshopper file" };
      dlg.Filters.Add(new FileFilter("Simple Markup Language", G2SmlExtension));

      if (pathHint != null)
        dlg.FileName = pathHint;

      if (dlg.Show(null) == DialogResult.Ok)
      {
        Logger.Add(Grasshopper2.Diagnostics.Level.Info, "Export dialog successfully completed for '" + dlg.FileName + "'");
        return dlg.FileName;
      }
      return null;
    }

    /// <summary>
    /// Returns whether overwriting the current or previously chosen file path is acceptable.
    /// Displays a warning dialog if <see cref="Document.File"/>.<see cref="File.FileOverwriteWarning"/>
    /// is not empty.
    /// </summary>
    private bool AllowOverwrite()
    {
      // With no document, or no saved path, there is nothing to overwrite and saving goes ahead
      // without asking.
      if (Document == null)
        return true;

      // There might not be any risk of overwriting anything
      if (!Document.File.HasPath)
        return true;

      if (string.IsNullOrWhiteSpace(Document.File.FileOverwriteWarning))
        return true;

      // The warning is shown at most once: saying Yes clears it, saying No cancels the save.
      if (MessageBox.Show(Document.File.FileOverwriteWarning, "File Overwrite Warning", MessageBoxButtons.YesNo, MessageBoxType.Warning) == DialogResult.Yes)
      {
        // The message is a one-time-only warning, so we clear it if the user chooses to ignore the warning.
        Document.File.FileOverwriteWarning = null;
        return true;
      }
      return false;
    }
    #endregion

    #region Clipboard 

    /// <summary>
    /// The static buffer is shared by every DocumentIO in the process, while the instance buffer is
    /// seen only by this object.
    /// </summary>
    private static byte[] _localClipboard;

    private byte[] _instanceClipboard;

    private bool SetClipboard(ClipboardKind kind, byte[] data)
    {
      try
      {
        switch (kind)
        {
          case ClipboardKind.Global:
            // The global clipboard is keyed by the custom type name, so a paste only finds data
            // that was put there under the same name.
            Clipboard.Instance.SetData(data, ClipboardDocumentType);
            return true;
          case ClipboardKind.Local:
            _localClipboard = data;
            return true;
          case ClipboardKind.Instance:
            _instanceClipboard = data;
            return true;
        }
      }
      catch (Exception ex)
      {
        Logger.Add(ex, $"{nameof(DocumentIO)}.{nameof(SetClipboard)}({kind})");
      }
      return false;
    }

    private byte[] GetClipboard(ClipboardKind kind)
    {
      try
      {
        switch (kind)
        {
          case ClipboardKind.Global:
            return Clipboard.Instance.GetData(ClipboardDocumentType);
          case ClipboardKind.Local:
            return _localClipboard;
          case ClipboardKind.Instance:
            return _instanceClipboard;
        }
      }
      catch (Exception ex)
      {
        Logger.Add(ex, $"{nameof(DocumentIO)}.{nameof(Paste)}({kind})");
      }
      return null;
    }

    /// <summary>
    /// Copies the selected <see cref="Document"/> objects to the indicated clipboard.
    /// </summary>
    public bool Copy(ClipboardKind kind)
    {
      if (Document == null)
        return false;

      // Copying with nothing selected returns false and leaves every clipboard unchanged.
      if (Document.Objects.SelectedCount == 0)
        return false;

      Node node = Node.Create("Clipboard");
      Document.Store(node, FileContents.SelectedObjects);
      byte[] bytes = IO.WriteNodeToByteArray(node);
      return SetClipboard(kind, bytes);
    }

    /// <summary>
    /// Load a new <see cref="Document"/> from the indicated clipboard.
    /// </summary>
    public bool Paste(ClipboardKind kind)
    {
      var bytes = GetClipboard(kind);
      // Missing, empty or unreadable data returns false and leaves the current Document in place.
      if (bytes == null || bytes.Length == 0)
        return false;

      IReader node = IO.ReadNodeFromByteArray(bytes);
      if (node == null)
        return false;

      // Paste replaces Document with a new document holding only the pasted objects; it does not
      // merge them into the existing one.
      Document = new Document(node);
      return true;
    }

    #endregion

    #region Load

    /// <summary>
    /// Load a new <see cref="Document"/> from a user chosen file path.
    /// </summary>
    public bool Open(IEnumerable<Document> blockingList = null, Action<Document> blockingCallback = null)
    {
      // Pop an open file dialog from the Rhino Ui.
      string path = ShowOpenDialog(Window, null, null);
      return Open(path, blockingList, blockingCallback);
    }

    /// <summary>
    /// Load a new <see cref="Document"/> from a provided path.
    /// </summary>
    public bool Open(string path, IEnumerable<Document> blockingList = null, Action<Document> blockingCallback = null)
    {
      if (string.IsNullOrWhiteSpace(path))
        return false;

      try
      {
        // Check if we have any editors that are blocking a file from being overwritten on accident
        if (blockingList != null)
        {
          foreach (Document doc in blockingList)
          {
            // Comparison ignores case, so a file already open in a blocking editor is caught even
            // when the path casing differs; the callback gets that document and the open returns
            // false.
            if (string.Equals(doc.File.Path, path, StringComparison.OrdinalIgnoreCase))
            {
              blockingCallback?.Invoke(doc);
              return false;
            }
          }
        }

        // Read the source file.
        switch (Path.GetExtension(path).ToLowerInvariant())
        {
          case G1XmlExtension:
          case G1BinaryExtension:
            if (!Open1(path))
              return false;
            if (TrackFiles)
              RecentFiles.AddFile(path, RecentFiles.State.Unchanged);
            break;
          case G2ZipExtension:
            if (!Open2(path))
              return false;
            if (TrackFiles)
              RecentFiles.AddFile(path, RecentFiles.State.Unchanged);
            break;
          // Autosave and backup files are not added to recent files, and they carry a warning that
          // is shown before they are overwritten.
          case G2AutoSaveExtension:
            if (!Open2(path))
              return false;
            Document.File.FileOverwriteWarning = "Are you sure you want to overwrite an AutoSave file?";
            break;
          case G2BackupExtension:
            if (!Open2(path))
              return false;
            Document.File.FileOverwriteWarning = "Are you sure you want to overwrite a Backup file?";
            break;
          default:
            // Unknown extensions throw, which sends them to the error dialog when reporting is on.
            throw new InvalidOperationException($"Unrecognised file extension: {Path.GetExtension(path)}");
        }

        // Open1 can succeed and still leave Document unset; this covers a migration that was
        // cancelled.
        if (Document == null)
          return false; // Migration process was cancelled

        return true;
      }
      catch (Exception ex)
      {
        if (ReportErrors)
        {
          ShowOpenError(ex);
          return false;
        }
        throw;
      }
    }

    #region G1

    /// <summary>
    /// Attempt (via mapping) to convert a Grasshopper 1 file into a Grasshopper 2 Document.
    /// </summary>
    private bool Open1(string path)
    {
      // Create the form representing the G1 Document and read that form from disk.
      var doc1 = Grasshopper1.Instance.CreateDocument(path);

      if (doc1 == null)
        return false;

      string name = Path.GetFileName(path);
      // A null level means the user cancelled the migration dialog or it failed; nothing is
      // converted.
      var level = MigrationDialog.Ask(Window, $"'{name}'", "Open", doc1);
      if (level == null)
        return false; // Migration process was cancelled or failed

      // Convert the G1 form into a G2 document.
      var doc2 = Convert1(doc1, level.Value);
      if (doc2 == null)
        return false;

      // From this point onwards the doc will be dirty, so we can rely on Modified in future
      doc2.File.FallbackName = Path.GetFileNameWithoutExtension(path);
      // Converted documents start out modified, so the user is asked about the unsaved result.
      doc2.Modify();
      Document = doc2;
      return true;
    }

    private static void Claim(Dictionary<Guid, IParameter> map, Guid id, IParameter parameter, string role)
    {
      // The first claim for an id wins and later ones are only logged, which makes the result
      // depend on the order of the objects.
      if (map.TryGetValue(id, out var existing))
      {
        Logger.Add(Level.Warning, $"Grasshopper 1 object {id} is claimed as a wire {role} by both '{existing.Nomen.Name}' and '{parameter.Nomen.Name}'; the first claim stands.");
        return;
      }
      map.Add(id, parameter);
    }

    /// <summary>
    /// Reads a <see cref="Guid"/> custom value and removes it from the object. Returns <see cref="Guid.Empty"/>
    /// if the value isn't present.
    /// </summary>
    private static Guid TakeGuid(IDocumentObject obj, string key)
    {
      // Reads the value before deleting it; a missing key gives Guid.Empty, which callers treat as
      // "none".
      var id = obj.CustomValues.Get(key, Guid.Empty);
      if (obj.CustomValues.IsDefined(key))
        obj.CustomValues.Delete(key);
      return id;
    }

    /// <summary>
    /// Convert a Grasshopper 1 document into a Grasshopper 2 document. Objects are migrated
    /// using methods on <see cref="Grasshopper1"/>.
    /// </summary>
    /// <param name="document1"></param>
    /// <param name="level"></param>
    internal static Document Convert1(IGH_Document document1, MigrationLevel level)
    {
      Document document2 = Document.NewInertDocument();
      document2.Display.Enabled = true;

      // Wire endpoints have to wait until the whole document has been migrated: a wire can
      // connect objects that appear later in the list than the wire does.
      var sourceMap = new Dictionary<Guid, IParameter>();
      var targetMap = new Dictionary<Guid, IParameter>();

      // Instance-id remaps have to wait too, or chains of remaps become random
      var idMap = new Dictionary<Guid, Guid>();

      // Remember what each object migrated from, before layout changes it
      var residues = new List<IDocumentObject[]>();

      // Wire endpoint ids that were stored explicitly during migration.
      var sourceById = new Dictionary<Guid, IParameter>();
      var targetById = new Dictionary<Guid, IParameter>();

      // Every object is migrated and registered before any wire is connected, because wires can
      // refer to objects further down the list.
      foreach (var object1 in document1.Objects)
      {
        var objects2 = object1.Migrate(level);
        residues.Add(objects2);
        foreach (var object2 in objects2)
        {
          document2.Objects.Add(object2);

          // Every object we ended up with for this single GH1 object
          foreach (var o in object2.EntireFamily)
          {
            // Recover and clear the stored ids, so that Undo neither accumulates them nor loses identity.
            if (o is IParameter p)
            {
              var parameterId = TakeGuid(o, "Grasshopper1SourceId");
              if (parameterId != Guid.Empty)
                Claim(sourceById, parameterId, p, "explicit source");

              parameterId = TakeGuid(o, "Grasshopper1TargetId");
              if (parameterId != Guid.Empty)
                Claim(targetById, parameterId, p, "explicit target");
            }

            var id = o.CustomValues.Get("Grasshopper1InstanceId", Guid.Empty);
            if (id == Guid.Empty)
              continue;

            o.CustomValues.Delete("Grasshopper1InstanceId");

            // Only the first remap of an id is kept; it is applied later, after all wires are in
            // place.
            if (!idMap.ContainsKey(id))
              idMap.Add(id, o.InstanceId);

            if (o is IParameter parameter)
            {
              // Non-output parameters can be wire targets and non-input parameters can be sources,
              // so a parameter that is neither input nor output is registered as both.
              if (parameter.Kind != Kind.Output)
                Claim(targetMap, id, parameter, "target");

              if (parameter.Kind != Kind.Input)
                Claim(sourceMap, id, parameter, "source");
            }
          }
        }
      }

      // Explicit endpoint ids always win over instance ids.
      foreach (var pair in sourceById)
        sourceMap[pair.Key] = pair.Value;
      foreach (var pair in targetById)
        targetMap[pair.Key] = pair.Value;

      // Normalisation runs after the maps are complete, and only if some migration is done.
      if (level != MigrationLevel.None)
        MigrationNormalisation.Run(document2, document1.Objects, sourceMap, residues);

      // Wires are replayed once the whole document is in place. A wire between objects that
      // appear later in the list than the wire itself would otherwise have nowhere to go.
      foreach (var wire in document1.Wires)
      {
        // Wires whose endpoints did not migrate are dropped silently; a failed connection is
        // logged and the rest of the wires still get replayed.
        if (!sourceMap.TryGetValue(wire.Source, out var source) || !targetMap.TryGetValue(wire.Target, out var target))
          continue;

        try
        {
          Connections.Connect(source, target, null);
        }
        catch (Exception ex)
        {
          Logger.Add(ex, "Convert1() replaying a wire.");
        }
      }

      // Swap custom values after the migration to keep the operation undo-able
      document2.Objects.ApplyIdMap(idMap);
      if (level == MigrationLevel.Total)
        MigrationCleanup.Run(document2);
      // Layout runs last and receives the residues recorded before any change, so it sees what
      // each G1 object became.
      MigrationLayout.Run(document2, residues.ToArray());
      return document2;
    }
    #endregion

    #region G2

    private bool Open2(string path)
    {
      // Load all entries from the archive file.
      Archive archive;
      using (Logger.MeasureSpan("Read archive from file."))
        archive = Archive.Read(path);

      if (!ResolveRequirements(archive, path))
        return false;

      using (Logger.MeasureSpan("Deserialise document from archive."))
        ArchiveToDocument(archive);

      return true;
    }

    /// <summary>
    /// Reports plugins the document needed but that weren't loaded. If plugin resolution is
    /// interactive, the user decides whether opening continues.
    /// </summary>
    private bool ResolveRequirements(Archive archive, string path)
    {
      PluginRequirement[] missing;
      try
      {
        // Unreadable requirements are logged and the open goes ahead as if none were missing.
        missing = PluginRequirements.Read(archive).Missing;
      }
      catch (Exception ex)
      {
        Logger.Add(ex, $"DocumentIO.{nameof(ResolveRequirements)}({path})");
        return true;
      }

      if (missing.Length == 0)
        return true;

      foreach (var req in missing)
        Logger.Add(Level.Warning, $"'{Path.GetFileName(path)}' needs the plugin '{req.Name}' " +
          $"({req.Version}), which is not loaded. {req.ObjectCount} object(s) in it will not be read.");

      // Non-interactive mode only logs missing plugins and never blocks the load.
      if (!ResolvePlugins)
        return true;

      var dialog = new MissingPluginDialog(path, missing);
      // The dialog's result decides whether opening continues.
      return dialog.ShowModal(Window ?? Editor.ThisOrRhino);
    }

    public static string ShowOpenDialog(Window window, string title, string pathHint)
    {
      window = window ?? Editor.ThisOrRhino;
      var dlg = new OpenFileDialog();
      // The first "All" filter is preselected, so every openable extension is shown by default.
      dlg.Filters.Add(new FileFilter("All", G2ZipExtension, G1BinaryExtension, G1XmlExtension, G2BackupExtension, G2AutoSaveExtension));
      dlg.Filters.Add(new FileFilter("Grasshopper 2", G2ZipExtension));
      dlg.Filters.Add(new FileFilter("Grasshopper 1", G1BinaryExtension, G1XmlExtension));
      dlg.Filters.Add(new FileFilter("Backup Files", G2BackupExtension));
      dlg.Filters.Add(new FileFilter("Autosave Files", G2AutoSaveExtension));
      dlg.CurrentFilterIndex = 0;

      dlg.Title = title ?? "Open a Grasshopper file";
      if (pathHint != null)
        dlg.FileName = pathHint;

      if (dlg.Show(null) == DialogResult.Ok)
        return dlg.FileName;
      return null;
    }

    public void Examine()
    {
      string pathHint = ShowOpenDialog(Window, "Examine a Grasshopper file", null);
      Examine(pathHint, false);
    }

    public void Examine(string path, bool useConsole)
    {
      Examiner examiner = new Examiner(path);

      if (useConsole)
        examiner.ShowInConsole();
      else
        examiner.ShowInUi();
    }
    #endregion
    #endregion

    #region Error reporting

    private static string OS
    {
      get
      {
        if (HostUtils.RunningOnWindows)
          return "Windows";

        if (HostUtils.RunningOnOSX)
          return "Mac OS";

        return "The OS";
      }
    }

    private void ShowOpenError(Exception ex)
    {
      if (!ReportErrors)
        return;

      if (ex is UnauthorizedAccessException)
      {
        new Error("File Open Error", ex)
        {
          Explanation = OS + " prevented Grasshopper from accessing this particular file.",
          Suggestions = "Close whatever program is currently blocking this file, or copy/move the file to a different location.",
        }.ShowModal(Grasshopper2.UI.ErrorFeedback.ErrorFields.Common);
      }
      else if (ex is FileNotFoundException)
      {
        new Error("File Open Error", ex)
        {
          Explanation = OS + " claims this particular file does not exist, although it is possible it was deleted before Grasshopper tried to access it.",
          Suggestions = "If the file does exist, copy or move it to a different location.",
        }.ShowModal(Grasshopper2.UI.ErrorFeedback.ErrorFields.Common);
      }
      else if (ex is DirectoryNotFoundException)
      {
        new Error("File Open Error", ex)
        {
          Explanation = OS + " claims the directory containing this file does not exist, although it is possible it was deleted before Grasshopper tried to access it.",
          Suggestions = "If the directory does exist, copy or move the file to a different location.",
        }.ShowModal(Grasshopper2.UI.ErrorFeedback.ErrorFields.Common);
      }
      else if (ex is System.Security.SecurityException)
      {
        new Error("File Open Error", ex)
        {
          Explanation = OS + " claims this particular file has security issues and will not allow Grasshopper to open it.",
          Suggestions = "Copy or move the file to a safe location, or delete the file if you do not trust its source.",
        }.ShowModal(Grasshopper2.UI.ErrorFeedback.ErrorFields.Common);
      }
      else if (ex is IOException)
      {
        new Error("File Open Error", ex)
        {
          Explanation = OS + " triggered a somewhat non-specific IO error when Grasshopper tried to open this file.",
          Suggestions = "Copy or move the file to a different location.",
        }.ShowModal(Grasshopper2.UI.ErrorFeedback.ErrorFields.Common);
      }
      else if (ex is InvalidDataException)
      {
        new Error("File Read Error", ex)
        {
          Explanation = "The file appears to be damaged, Grasshopper is unable to unpack it.",
          Suggestions = "Copy the file, change the extension to *.zip and try to open it manually to check whether it is corrupted.",
        }.ShowModal(Grasshopper2.UI.ErrorFeedback.ErrorFields.Common);
      }
      else
      {
        var err = new Error("File Open Error", ex);
        err.ShowModal(Grasshopper2.UI.ErrorFeedback.ErrorFields.Common);
      }
    }

    private void ShowSaveError(Exception ex)
    {
      if (!ReportErrors)
        return;

      if (ex is UnauthorizedAccessException)
      {
        new Error("File Save Error", ex)
        {
          Explanation = OS + " prevented Grasshopper from accessing this particular location.",
          Suggestions = "Close whatever program is currently blocking this location, or save the file to a different location.",
        }.ShowModal(Grasshopper2.UI.ErrorFeedback.ErrorFields.Common);
      }
      else if (ex is DirectoryNotFoundException)
      {
        new Error("File Save Error", ex)
        {
          Explanation = OS + " claims the directory does not exist, although it is possible it was deleted before Grasshopper tried to access it.",
          Suggestions = "If the directory does exist, save the file to a different location.",
        }.ShowModal(Grasshopper2.UI.ErrorFeedback.ErrorFields.Common);
      }
      else if (ex is System.Security.SecurityException)
      {
        new Error("File Save Error", ex)
        {
          Explanation = OS + " claims this particular location has security issues and will not allow Grasshopper to save to it.",
          Suggestions = "Save the file to a safe location.",
        }.ShowModal(Grasshopper2.UI.ErrorFeedback.ErrorFields.Common);
      }
      else if (ex is IOException)
      {
        new Error("File Save Error", ex)
        {
          Explanation = OS + " triggered a somewhat non-specific IO error when Grasshopper tried to save this file.",
          Suggestions = "Save the file to a different location.",
        }.ShowModal(Grasshopper2.UI.ErrorFeedback.ErrorFields.Common);
      }
      else
      {
        var err = new Error("File Write Error", ex);
        err.ShowModal(Grasshopper2.UI.ErrorFeedback.ErrorFields.Common);
      }
    }
    #endregion

    #region ZIP

    private static readonly HashSet<string> _sandBoxVerifiedPaths = new HashSet<string>();

    /// <summary>
    /// Reads the texts of all scribbles in a file without loading the document.
    /// </summary>
    public static string[] FindScribbleTexts(string file)
    {
      var scribbles = new List<string>();
      try
      {
        var archive = Archive.Read(file);
        var objectListNode = archive.GetRoot("document.root").FindNode("Objects");
        var scribbleIoId = IO.GetIoId(typeof(ScribbleObject), false);

        foreach (var objectReader in ObjectList.ObjectListReaders(objectListNode))
        {
          var objectNode = objectReader.FindReader("obj");
          var ioIdItem = objectNode.FindItem("__ioid");
          // Entries whose io id is missing, is not stored as an ID, or belongs to another type are
          // skipped.
          if (ioIdItem is null || ioIdItem.Type != GrasshopperIO.DataBase.DataType.Guid128 ||
            ioIdItem.GetGuid != scribbleIoId) continue;

          var custom = objectNode.FindReader("CustomValues");
          if (custom is null) continue;

          var customValues = new KeyedValues(custom);
          var scribbleText = customValues.Get("ScribbleText", string.Empty);
          if (!string.IsNullOrWhiteSpace(scribbleText))
            scribbles.Add(scribbleText);
        }
      }
      catch { }
      return scribbles.ToArray();
    }

    /// <summary>
    /// Writes the entire document to the specified file.
    /// </summary>
    private bool DocumentToGhzFile(string file, FileContents contents, BackupMethod method, string stampFormat, Action<Archive> populate = null)
    {
      // Autosaves and backups are not written in Sandbox mode
      if (Settings.SandBox)
      {
        // Sandbox refuses autosave and backup extensions outright, before any serialisation, and
        // returns false rather than throwing.
        string ext = Path.GetExtension(file).ToLowerInvariant();
        if (ext == G2AutoSaveExtension || ext == G2BackupExtension)
          return false;
      }

      // First serialise the data itself to an archive in memory (without saving).
      Archive archive;
      using (Logger.MeasureSpan("Serialise document to archive."))
        archive = DocumentToArchive(file, Compression, contents);

      // If the caller provided any custom tasks before saving
      if (populate != null)
        populate(archive);

      Logger.Add(Level.Info, "Document serialised to archive.");

      // Resolve the default backup method from the document
      if (method == BackupMethod.Default)
      {
        // Default is resolved in two steps: first the method stored on the document, and if that
        // is Default too, no backup at all. A caller passing Default therefore never gets a backup
        // unless the document asks for one.
        method = Document.File.BackupMethod;

        // If the document also thinks no backup should be done, we don't need to do it!
        if (method == BackupMethod.Default)
          method = BackupMethod.None;
      }

      // If we can't do a user folder, do a parallel save
      if (method == BackupMethod.UserFolder && !Document.File.EnsureSaveBackupFolder())
        method = BackupMethod.SameFolder;

      Logger.Add(Level.Info, $"Save method resolved as {method}.");

      // Resolve the file-path format
      if (stampFormat == null)
        stampFormat = Document.File.BackupTimestampWithFallback;

      // Ask the user if we're in Sandbox mode and trying to save an existing file
      if (!SandBoxAllowsSave(file))
        return false;

      // Memory size formatter
      var memFmt = new Func<long, string>((bytes) =>
      {
        // Divides by 1024 until the value is below 1024 or the largest unit is reached. For
        // example 1536 gives "1.5 KB" and 5,242,880 gives "5 MB".
        string[] sizes = { "B", "KB", "MB", "GB", "TB", "PB" };
        double size = bytes;
        int i = 0;
        for (; size >= 1024.0 && i < sizes.Length - 1; i++, size /= 1024.0) { }
        return $"{size:0.#} {sizes[i]}";
      });

      // Then write the archive to the correct location according to backup and compression settings
      string backupFilePath;
      // The span label is cut to at most 90 characters of the path so long paths do not bloat the
      // log.
      using (Logger.MeasureSpan("Write archive to file " + file.Substring(0, Math.Min(file.Length, 90))))
      {
        // If a backup is required, copy the previous save to the backup path before writing
        if (method == BackupMethod.ChildFolder || method == BackupMethod.SameFolder || method == BackupMethod.UserFolder)
        {
          // In Sandbox the backup copy is skipped but the main file is still written; the consent
          // check above already ran for it.
          if (!Settings.SandBox)
          {
            // Resolve the backup name and attempt to copy the previous save to the backup path
            backupFilePath = ResolvePath(file, method, stampFormat);
            // The copy never overwrites, and ResolvePath only returns a name that does not exist
            // yet. If the source file does not exist (first save), the copy fails, is logged, and
            // the save carries on.
            TryCopyFile(file, backupFilePath, false);
          }
          // A failed backup copy does not prevent the save
          if (TryWriteFile(archive, file, out int bytes))
          {
            Logger.Add(Level.Info, memFmt(bytes) + " written.");
            return true;
          }
          return false;
        }
        else if (TryWriteFile(archive, file, out int written))
        {
          Logger.Add(Level.Info, memFmt(written) + " written.");
          return true;
        }
        return false;
      }
    }

    internal Archive DocumentToAutoSaveArchive(string file)
    {
      // Returns null in Sandbox, so callers have to handle the absence of an archive.
      if (Settings.SandBox)
        return null;

      using (Logger.MeasureSpan("Serialise document to autosave archive."))
      {
        // Caching is switched only for the duration of serialisation and is always restored in
        // finally, even when serialisation throws.
        bool wasActive = PersistentDataCache.Active;
        PersistentDataCache.Active = Settings.CacheAutoSaveData.Value;
        try
        {
          return DocumentToArchive(file, GrasshopperIO.DataBase.Compression.Slow, FileContents.Small);
        }
        finally
        {
          PersistentDataCache.Active = wasActive;
        }
      }
    }

    private bool DocumentToSmlFile(string file, FileContents contents)
    {
      // Remove file contents that are not applicable.
      contents &= ~FileContents.Projection;
      contents &= ~FileContents.Canvas; // Sml does not contain canvas data
      contents &= ~FileContents.Viewport; // Sml does not contain viewport data
      contents &= ~FileContents.Plugins; // Sml does not contain plugin data

      // First serialise the data itself to an archive in memory (without saving).
      Archive archive;
      using (Logger.MeasureSpan("Serialise document to archive."))
        archive = DocumentToArchive(file, GrasshopperIO.DataBase.Compression.Slow, contents);

      Logger.Add(Level.Info, "Document serialised to archive.");

      if (!SandBoxAllowsSave(file))
        return false;

      using (Logger.MeasureSpan("Write archive to sml."))
      {
        try
        {
          // Written as "Document.root" but read elsewhere as "document.root"; whether these match
          // depends on how Archive compares root names.
          var node = archive.GetRoot("Document.root");
          if (node is not null)
          {
            var writer = new SmlWriter(" ");
            ((ISml)node).Write(writer, new GrasshopperIO.DataBase.WriteContext(file));
            // Only the document root is written as text; any other archive entries built above are
            // discarded.
            File.WriteAllText(file, writer.ToString());
            return true;
          }
          return false;
        }
        catch (Exception ex)
        {
          Logger.Add(ex, $"DocumentIO.TryWriteFile()");
          return false;
        }
      }
    }

    /// <summary>
    /// If we are in Sandbox mode, warn that we should not overwrite files and return false unless the
    /// user explicitly grants permission. Once permission has been granted, save this by storing the path.
    /// </summary>
    /// <param name="file"></param>
    /// <returns></returns>
    private static bool SandBoxAllowsSave(string file)
    {
      // In Sandbox mode an existing file needs explicit consent once per exact path string; new
      // files and non-Sandbox saves pass straight through. The path is recorded on every allowed
      // call, so a path that did not exist at its first save is never asked about later, even
      // after it has been created. Paths differing only in case or separators count as different
      // entries.
      if (Settings.SandBox && File.Exists(file) && !_sandBoxVerifiedPaths.Contains(file))
      {
        var result = global::Eto.Forms.Application.Instance.Invoke(() =>
          MessageBox.Show(
            $"Files may not be overwritten in Sandbox mode without express permission. Do you wish to grant that permission for this particular file path:{Environment.NewLine}{file}{Environment.NewLine}{Environment.NewLine}" +
            "Clicking 'Yes' means you will not be asked again for this file. Note that the file backup mechanism is also disabled while in Sandbox.",
            "File Overwrite Warning", MessageBoxButtons.YesNo, MessageBoxType.Question, MessageBoxDefaultButton.No));

        if (result == DialogResult.No)
          return false;
      }
      // Recording happens for every allowed save, Sandbox or not, so the set only grows for the
      // lifetime of the process.
      _sandBoxVerifiedPaths.Add(file);
      return true;
    }

    /// <summary>
    /// Resolves an unused backup file path for the given file.
    /// </summary>
    /// <param name="file"></param>
    /// <param name="method"></param>
    /// <param name="stampFormat"></param>
    /// <returns></returns>
    private string ResolvePath(string file, BackupMethod method, string stampFormat)
    {
      // Backup name is "<name> <stamp>[(n)]<ext>", with .ghz becoming .ghbackup. For example
      // "Tower.ghz" with stamp "2024-1" gives "Tower 2024-1.ghbackup", then "Tower
      // 2024-1(1).ghbackup" if that already exists.
      string path = ResolveFolder(method, file);
      string openName = Path.GetFileNameWithoutExtension(file);
      string openExt = Path.GetExtension(file);

      // Ordinal, case-sensitive comparison: a file named "X.GHZ" keeps its own extension for its
      // backup.
      if (string.Equals(openExt, G2ZipExtension))
        openExt = G2BackupExtension;

      string info;
      try
      {
        // The stamp comes from the last write time of the file being replaced, so it dates the
        // content being backed up. If that lookup throws, the current time is used instead.
        info = File.GetLastWriteTime(file).ToString(stampFormat);
      }
      catch
      {
        info = DateTime.Now.ToString(stampFormat);
      }

      // Find the next free filename
      for (int i = 0; i < int.MaxValue; i++)
      {
        string targetName = openName + " " + info;
        if (i > 0)
          targetName += $"({i})";
        targetName += openExt;
        string resolvedFilePath = Path.Combine(path, targetName);

        if (!File.Exists(resolvedFilePath))
          return resolvedFilePath;
      }

      throw new InvalidProgramException("Could not generate a suitable, unused backup name.");
    }

    /// <summary>
    /// Determines the resolved folder path as specified per <see cref="BackupMethod"/>.
    /// </summary>
    /// <returns>Backup folder path as string.</returns>
    private string ResolveFolder(BackupMethod method, string file)
    {
      // Find a suitable backup folder
      string path = Path.GetDirectoryName(file);
      if (method == BackupMethod.ChildFolder)
      {
        // Guarantees exactly one separator before the child folder name, whether or not the
        // directory string already ends with one.
        if (!path.EndsWith(Path.DirectorySeparatorChar.ToString()))
          path += Path.DirectorySeparatorChar;
        path += "Grasshopper Backups" + Path.DirectorySeparatorChar;
      }
      else if (method == BackupMethod.UserFolder)
      {
        path = Document?.File.BackupUserFolder;
        if (string.IsNullOrWhiteSpace(path))
          path = Folders.RoamingAppDataFolder + "Backups" + Path.DirectorySeparatorChar;
      }
      // Else it's parallel file, ie use "path" as is

      // Ensure the output folder exists
      try
      {
        // Failure to create the folder is only logged, so the following copy fails and is logged
        // too, and the main save still proceeds.
        if (!Directory.Exists(path))
          Directory.CreateDirectory(path);
      }
      catch (Exception ex)
      {
        Logger.Add(ex, $"DocumentIO.ResolveFolder()…'{path}'");
        // Fail silently
      }
      return path;
    }
    #endregion

    #region Try File Operations
    /// <summary>
    /// Writes an archive to some file location.
    /// </summary>
    /// <param name="archive"></param>
    /// <param name="file"></param>
    /// <param name="nBytesWritten"></param>
    /// <returns></returns>
    private static bool TryWriteFile(Archive archive, string file, out int nBytesWritten)
    {
      nBytesWritten = 0;
      try
      {
        archive.Write(file, out var temp);
        nBytesWritten = temp;
        return true;
      }
      catch (Exception ex)
      {
        Logger.Add(ex, "DocumentIO.TryWriteFile()");
        throw;
      }
    }

    /// <summary>
    /// Copies a file to some file location if possible. Acts as a wrapper for System.IO.File.Copy() in try-catch form to handle IO exceptions that
    /// might occur when overwriting an existing file (destination path).
    /// </summary>
    /// <param name="from">Source filename</param>
    /// <param name="to">Destination filename</param>
    /// <param name="overwrite">true if <paramref name="to"/> can be overwritten; otherwise, false.</param>
    /// <returns>true if the copy succeeded; otherwise, false.</returns>
    private static bool TryCopyFile(string from, string to, bool overwrite)
    {
      try
      {
        File.Copy(from, to, overwrite);
        return true;
      }
      catch (Exception ex)
      {
        Logger.Add(ex, $"DocumentIO.TryCopyFile()");
        return false;
      }
    }
    #endregion

    #region Archive Construction

    /// <summary>
    /// Serializes the current document to a <see cref="Archive"/> using the supplied <see cref="FileContents"/> specification.
    /// </summary>
    private Archive DocumentToArchive(string location, GrasshopperIO.DataBase.Compression compression, FileContents contents)
    {
      // Notes are written whatever contents are requested; plugins, canvas image and viewport
      // image are each gated by their own flag.
      var archive = new Archive(location);
      archive.Compression = compression;
      WriteDocument(archive, location, contents);
      WriteUserNotes(archive);

      // With SelectedObjects set, the plugin list covers only the selected objects.
      if (contents.HasFlag(FileContents.Plugins)) WritePlugins(archive, contents.HasFlag(FileContents.SelectedObjects));
      if (contents.HasFlag(FileContents.Canvas)) WriteCanvasImage(archive);
      if (contents.HasFlag(FileContents.Viewport)) WriteViewportImage(archive);
      return archive;
    }

    private void WriteDocument(Archive archive, string file, FileContents contents)
    {
      var node = Node.Create("Document");
      Document.Store(node, contents);
      archive.AddRoot("Document.root", node);

      if (RetainRoot)
        DocumentRoot = node;
    }

    /// <summary>
    /// If the document uses 3rd party plugins, we need to record their versions.
    /// </summary>
    /// <param name="archive"></param>
    /// <param name="selectedOnly"></param>
    private void WritePlugins(Archive archive, bool selectedOnly)
    {
      // An empty document writes no plugin requirements at all, so nothing is reported as missing
      // when it is loaded.
      if (Document.Objects.Count == 0)
        return;

      try
      {
        PluginRequirements.FromDocument(Document, selectedOnly).Write(archive);
      }
      catch (Exception ex)
      {
        Logger.Add(ex, $"{nameof(DocumentIO)}.{nameof(WritePlugins)}()");
      }
    }

    /// <summary>
    /// Write custom notes as loose entry if provided
    /// </summary>
    /// <param name="archive"></param>
    private void WriteUserNotes(Archive archive)
    {
      if (!string.IsNullOrWhiteSpace(Document.Notes))
        archive.AddText("Notes.txt", Document.Notes);
    }

    /// <summary>
    /// Draws the document canvas into a thumbnail bitmap and adds it to the file.
    /// </summary>
    private void WriteCanvasImage(Archive archive)
    {
      Grasshopper2.UI.Canvas.Canvas canvas = Editor.Instance?.Canvas;

      // The canvas is only redrawn when it shows this document; otherwise the thumbnail stored on
      // the document is reused, and nothing is written if that is absent or disposed.
      if (canvas is not null && Document == canvas.Document)
      {
        var firstView = canvas.DrawToBitmap();
        if (firstView is not null)
          Document.File.Thumbnail = firstView;
      }

      var bitmap = Document.File.Thumbnail;
      if (bitmap is null || bitmap.IsDisposed)
        return;

      using (MemoryStream rms = new MemoryStream())
      {
        bitmap.Save(rms, ImageFormat.Png);
        archive.AddData("canvas.png", rms.ToArray());
      }
    }

    /// <summary>
    /// Attempts to capture the active viewport to a jpeg file format.
    /// </summary>
    private void WriteViewportImage(Archive archive)
    {
      try
      {
        // No viewport capture when the document's preview bounds are invalid, for example when it
        // previews nothing.
        if (!Document.Display.PreviewBounds().IsValid)
          return;

        var firstView = Rhino.RhinoDoc.ActiveDoc?.Views?.ActiveView;
        if (firstView is null)
          return;

        // Fixed 500 x 300 capture without grid, axes or transparency, to keep the thumbnail small
        // and uniform.
        var capture = new Rhino.Display.ViewCapture
        {
          Width = 500,
          Height = 300,
          ScaleScreenItems = false,
          DrawGrid = false,
          DrawGridAxes = false,
          DrawAxes = false,
          TransparentBackground = false
        };

        using (var bmp = capture.CaptureToBitmap(firstView))
          if (bmp is not null)
          {
            using (MemoryStream rms = new MemoryStream())
            {
              bmp.Save(rms, System.Drawing.Imaging.ImageFormat.Jpeg);
              archive.AddData("viewport.jpg", rms.ToArray());
            }
          }
      }
      catch (Exception ex)
      {
        Logger.Add(ex, $"{nameof(DocumentIO)}.{nameof(WriteViewportImage)}()");
      }
    }
    #endregion

    #region Load Archive
    /// <summary>
    /// Parses a <see cref="Archive"/> into a <see cref="Document"/> object that we can display.
    /// </summary>
    /// <param name="archive"></param>
    private void ArchiveToDocument(Archive archive)
    {
      // Lower-case root name here, whereas WriteDocument stores "Document.root".
      var node = archive.GetRoot("document.root");
      if (RetainRoot)
        DocumentRoot = node;

      var doc = new Document(node);
      // The path is set to the archive location even for backup and autosave files; Open then sets
      // an overwrite warning for those.
      doc.File.Path = archive.Location;

      // Runs after the document is built so that placeholders exist to receive versions; any
      // failure is only logged and the load continues.
      AdoptPlaceholderVersions(archive, doc);

      try
      {
        // PNG takes precedence and JPG is the fallback. A bad image is only logged and never stops
        // the load.
        var bytes = archive.GetData("canvas.png") ?? archive.GetData("canvas.jpg");
        if (bytes is not null)
        {
          using (MemoryStream ms = new MemoryStream(bytes))
            doc.File.Thumbnail = new global::Eto.Drawing.Bitmap(ms);
        }
      }
      catch (Exception ex)
      {
        Logger.Add(ex, $"DocumentIO.ArchiveToDocument()");
      }
      Document = doc;
    }

    /// <summary>
    /// The archive says which version of each missing plugin is needed. Tell every placeholder
    /// about it so there is somewhere to store its data.
    /// </summary>
    private static void AdoptPlaceholderVersions(Archive archive, Document doc)
    {
      try
      {
        var reqs = PluginRequirements.Read(archive);
        if (reqs.Count == 0)
          return;

        foreach (var obj in doc.Objects.Forwards)
        {
          if (obj is not IPlaceholder ph || ph.OriginalPluginId == Guid.Empty)
            continue;

          foreach (var req in reqs.All)
          {
            if (req.Id != ph.OriginalPluginId)
              continue;

            ph.OriginalPluginVersion = req.Version;
            ph.RefineForeignIds(req.Objects);
            // Only the first requirement with a matching plugin id is applied to each placeholder.
            break;
          }
        }
      }
      catch (Exception ex)
      {
        Logger.Add(ex, $"DocumentIO.AdoptPlaceholderVersions()");
      }
    }

    /// <summary>
    /// Attempts to grab a viewport thumbnail from a file without loading objects.
    /// </summary>
    public static global::Eto.Drawing.Bitmap TryHarvestViewportThumbnail(string file)
    {
      try
      {
        var archive = Archive.Read(file, FilterViewport);

        var viewport = archive.GetData("viewport.png");
        if (viewport is not null)
          return new global::Eto.Drawing.Bitmap(viewport);

        viewport = archive.GetData("viewport.jpg");
        if (viewport is not null)
          return new global::Eto.Drawing.Bitmap(viewport);

        return null;
      }
      catch (Exception ex)
      {
        Logger.Add(ex, $"DocumentIO.TryHarvestViewportThumbnail()");
        return null;
      }
    }

    /// <summary>
    /// Attempts to grab a canvas image from a file without loading objects.
    /// </summary>
    public static global::Eto.Drawing.Bitmap TryHarvestCanvasThumbnail(string file)
    {
      try
      {
        var archive = Archive.Read(file, FilterCanvas);
        byte[] canvas = null;

        canvas = archive.GetData("canvas.png");
        if (canvas is not null)
          return new global::Eto.Drawing.Bitmap(canvas);

        canvas = archive.GetData("canvas.jpg");
        if (canvas is not null)
          return new global::Eto.Drawing.Bitmap(canvas);

        return null;
      }
      catch (Exception ex)
      {
        Logger.Add(ex, $"DocumentIO.TryHarvestCanvasThumbnail()");
        return null;
      }
    }

    /// <summary>
    /// Attempts to grab both canvas and viewport thumbnails from a file without loading objects.
    /// Either (or both) out parameters will be null if they cannot be found.
    /// </summary>
    internal static void TryHarvestThumbnails(string file, out global::Eto.Drawing.Bitmap canvas, out global::Eto.Drawing.Bitmap viewport)
    {
      canvas = null;
      viewport = null;

      try
      {
        // The filter reads only the image entries, so the document itself is never deserialised. A
        // failure in either bitmap leaves the outputs as they were at that point.
        var archive = Archive.Read(file, entry => FilterCanvas(entry) || FilterViewport(entry));
        canvas = ToBitmap(archive.GetData("canvas.png") ?? archive.GetData("canvas.jpg"));
        viewport = ToBitmap(archive.GetData("viewport.png") ?? archive.GetData("viewport.jpg"));
      }
      catch (Exception ex)
      {
        Logger.Add(ex, $"DocumentIO.TryHarvestThumbnails()");
      }
    }

    /// <summary>
    /// Safely converts the supplied bytes into a bitmap, if any bytes are provided.
    /// </summary>
    private static global::Eto.Drawing.Bitmap ToBitmap(byte[] bytes)
    {
      if (bytes is null)
        return null;

      return new global::Eto.Drawing.Bitmap(bytes);
    }

    /// <summary>
    /// Extraction filter method that determines whether a particular archive file should be read (or skipped).
    /// </summary>
    /// <param name="entry">Name of the file as it appears in the archive.</param>
    /// <returns>True if it should be extracted; otherwise, false.</returns>
    private static bool FilterViewport(string entry)
    {
      if (string.Equals(entry, "viewport.png", StringComparison.OrdinalIgnoreCase))
        return true;
      if (string.Equals(entry, "viewport.jpg", StringComparison.OrdinalIgnoreCase))
        return true;
      return false;
    }

    /// <summary>
    /// Extraction filter method that determines whether a particular archive file should be read (or skipped).
    /// </summary>
    /// <param name="entry">Name of the file as it appears in the archive.</param>
    /// <returns>True if it should be extracted; otherwise, false.</returns>
    private static bool FilterCanvas(string entry)
    {
      if (string.Equals(entry, "canvas.png", StringComparison.OrdinalIgnoreCase))
        return true;
      if (string.Equals(entry, "canvas.jpg", StringComparison.OrdinalIgnoreCase))
        return true;
      return false;
    }
    #endregion

    #region Save Node

    public sealed class ObjectNodeMatcher : NodeMatcher
    {
      public override bool Find(Node baseNode, IReadOnlyList<Node> potentialMatches, out int matchingIndex)
      {
        if (IsObjectNode(baseNode, out var guid, out var ioid))
        {
          for (int i = 0; i < potentialMatches.Count; i++)
          {
            if (IsObjectNode(potentialMatches[i], out var guid1, out var ioid1) && guid == guid1 && ioid == ioid1)
            {
              matchingIndex = i;
              return true;
            }
          }
          matchingIndex = -1;
          return false;
        }
        // Nodes that are not object blobs fall back to the base matching. Object blobs match only
        // on the same id and the same io id.
        return base.Find(baseNode, potentialMatches, out matchingIndex);
      }

      private static bool IsObjectNode(Node node, out Guid guid, out Guid ioid)
      {
        // An object node is an indexed "blob" that has "name" and "kind" items and an "obj" child
        // carrying both "id" and "__ioid".
        if (node.Name.IsIndexed && node.Name.Label == "blob" && node.HasItem("name") && node.HasItem("kind"))
        {
          Node obj = node.FindNode("obj");
          if (obj is not null && obj.HasItem("id") && obj.HasItem("__ioid"))
          {
            guid = obj.Guid128("id");
            ioid = obj.Guid128("__ioid");
            return true;
          }
        }
        guid = default(Guid);
        ioid = default(Guid);
        return false;
      }
    }
    #endregion
  }
}
