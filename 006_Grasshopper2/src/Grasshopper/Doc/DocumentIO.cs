/*
 * Loads, saves, exports and copies Grasshopper documents through an instance that wraps one
 * Document. Saving turns the document into an Archive (zip or SML), may copy the existing file to
 * a timestamped backup, then writes the archive. Opening picks a path by file extension: it either
 * upgrades a legacy Grasshopper 1 document object by object or reads a Grasshopper 2 archive, and
 * then replaces Document with the result. Clipboard copy and paste use the same node format over
 * global, process-wide or per-instance byte buffers. Failures are logged and, when ReportErrors is
 * set, shown as modal dialogs instead of being rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Diagnostics;
using Grasshopper.Framework;
using Grasshopper.Interop;
using Grasshopper.Kernel;
using Grasshopper.Parameters;
using Grasshopper.Parameters.Connections;
using Grasshopper.UI.ErrorFeedback;
using Grasshopper.Undo;
using GrasshopperIO;
using GrasshopperIO.DataBase;

namespace Grasshopper.Doc
{
  public sealed class DocumentIO
  {
    #region Extension Constants

    public const string G2ZipExtension = ".ghz";
    public const string G2SmlExtension = ".sml";
    public const string G2BackupExtension = ".ghbackup";
    public const string G2AutoSaveExtension = ".ghautosave";
    public const string G1BinaryExtension = ".gh";
    public const string G1XmlExtension = ".ghx";

    [Obsolete("This extension recognition is being retired.")]
    public const string G1DataExtension = ".ghdata";

    public const string ClipboardDocumentType = "GH2DOC";

    #endregion

    #region Public members

    /// <summary>
    /// Paths the user has allowed to be overwritten in sandbox mode. The set is static, so it is
    /// shared by every instance for the life of the process. It uses the default case-sensitive
    /// string comparison, so the same path written with different casing is asked about again.
    /// </summary>
    private static readonly HashSet<string> _sandBoxVerifiedPaths = new HashSet<string>();

    /// <summary>
    /// Every argument is optional; the document can also be supplied later by Open or Paste, which
    /// replace it.
    /// </summary>
    public DocumentIO(Document document = null, bool trackFiles = true, bool reportErrors = true, bool retainRoot = false)
    {
      Document = document;

      TrackFiles   = trackFiles;
      RetainRoot   = retainRoot;
      ReportErrors = reportErrors;
    }

    public Document     Document     { get; private set; }
    /// <summary>
    /// Set only when RetainRoot is true; it holds the root node from the most recent write or read.
    /// </summary>
    public Node         DocumentRoot { get; private set; }
    public Window       Window       { get; set; }
    public bool         TrackFiles   { get; }
    public bool         ReportErrors { get; }
    public bool         RetainRoot   { get; }

    /// <summary>
    /// Checks any overwrite warning first, and shows a dialog only when the document has no path
    /// yet. A cancelled dialog gives a null path, which makes the inner Save return false.
    /// </summary>
    public bool Save(FileContents contents = FileContents.All)
    {
      if (!AllowOverwrite())
        return false;

      var path = Document.File.Path;
      if (string.IsNullOrEmpty(path))
        path = ShowSaveDialog("Save '" + Document.File.DisplayText + "'", null);

      return Save(path, contents);
    }

    public bool SaveAs(FileContents contents = FileContents.All)
    {
      var path = ShowSaveDialog("Save As '" + Document.File.DisplayText + "'", null);
      return Save(path, contents);
    }

    public bool SaveCopy(FileContents contents = FileContents.All)
    {
      var path = ShowSaveDialog("Save a Copy '" + Document.File.DisplayText + "'", null);
      return SaveCopy(path, contents);
    }

    public bool Export(FileContents contents = FileContents.All)
    {
      var path = ShowExportDialog("Export '" + Document.File.DisplayText + "'", null);
      return Export(path, contents);
    }

    /// <summary>
    /// The document's path changes only after a successful write, which is the only difference from
    /// SaveCopy.
    /// </summary>
    public bool Save(string path, FileContents contents = FileContents.All)
    {
      if (!SaveCopy(path, contents))
        return false;

      Document.File.Path = path;
      return true;
    }

    /// <summary>
    /// A false return without an exception means an empty path, or a save that the sandbox rules
    /// refused. Exceptions are logged and then either reported (returning false) or rethrown,
    /// depending on ReportErrors.
    /// </summary>
    public bool SaveCopy(string path, FileContents contents = FileContents.All, BackupMethod method = BackupMethod.Default, string stampFormat = null)
    {
      if (string.IsNullOrEmpty(path))
        return false;

      try
      {
        var success = DocumentToGhzFile(path, contents, method, stampFormat);
        if (TrackFiles && success)
          RecentFiles.AddFile(path, RecentFiles.State.Modified);

        return success;
      }
      catch (Exception e)
      {
        Logger.Add(e, "DocumentIO.SaveCopy()");

        if (ReportErrors)
        {
          ShowSaveError(e);
          return false;
        }

        throw;
      }
    }

    /// <summary>
    /// Only the SML extension is handled. Any other extension raises an exception, which then goes
    /// through the same log-and-report handling as a failed write.
    /// </summary>
    public bool Export(string path, FileContents contents = FileContents.All)
    {
      if (string.IsNullOrEmpty(path))
        return false;

      try
      {
        var extension = Path.GetExtension(path).ToLowerInvariant();
        if (extension == G2SmlExtension)
          return DocumentToSmlFile(path, contents);

        throw new Exception("Unknown file extension: " + extension);
      }
      catch (Exception e)
      {
        Logger.Add(e, "DocumentIO.Export()");

        if (ReportErrors)
        {
          ShowSaveError(e);
          return false;
        }

        throw;
      }
    }

    public string ShowSaveDialog(string title, string pathHint)
    {
      // Falls back to the editor window (or the host) when no owner window was assigned.
      var owner = Window ?? UI.Editor.ThisOrRhino;
      var ghdoc = new SaveFileDialog
      {
        Filters =
        {
          new FileFilter("Grasshopper 2", G2ZipExtension),
        },
        Title = title ?? "Save a Grasshopper file",
      };
      if (pathHint != null)
        ghdoc.FileName = pathHint;

      if (ghdoc.ShowDialog(owner) == DialogResult.Ok)
      {
        Logger.Add(Level.Info, "Save dialog successfully completed for '" + ghdoc.FileName + "'");
        return ghdoc.FileName;
      }

      return null;
    }

    public string ShowExportDialog(string title, string pathHint)
    {
      var owner = Window ?? UI.Editor.ThisOrRhino;
      var ghdoc = new SaveFileDialog
      {
        Title = title ?? "Export a Grasshopper file",
        Filters =
        {
          new FileFilter("Simple Markup Language", G2SmlExtension),
        },
      };
      if (pathHint != null)
        ghdoc.FileName = pathHint;

      if (ghdoc.ShowDialog(owner) == DialogResult.Ok)
      {
        Logger.Add(Level.Info, "Export dialog successfully completed for '" + ghdoc.FileName + "'");
        return ghdoc.FileName;
      }

      return null;
    }

    /// <summary>
    /// Asks only when the document has a path and a non-blank warning. Opening an autosave or
    /// backup file sets such a warning. Answering Yes clears the warning, so later saves of the
    /// same document do not ask again.
    /// </summary>
    private bool AllowOverwrite()
    {
      if (Document == null)
        return true;

      if (!Document.File.HasPath)
        return true;

      if (string.IsNullOrWhiteSpace(Document.File.FileOverwriteWarning))
        return true;

      if (MessageBox.Show(Document.File.FileOverwriteWarning, "File Overwrite Warning", MessageBoxButtons.YesNo, MessageBoxType.Warning, MessageBoxDefaultButton.Default) == DialogResult.Yes)
      {
        Document.File.FileOverwriteWarning = null;
        return true;
      }
      return false;
    }

    #endregion

    #region Clipboard methods

    /// <summary>
    /// Global uses the system clipboard under the document format name. Local uses a static buffer
    /// shared by all instances. Instance uses a buffer owned by this object only. An unknown kind,
    /// or a clipboard exception (which is logged), returns false.
    /// </summary>
    private bool SetClipboard(ClipboardKind kind, byte[] data)
    {
      try
      {
        switch (kind)
        {
          case ClipboardKind.Global:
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
      catch (Exception e)
      {
        Logger.Add(e, $"{nameof(DocumentIO)}.{nameof(SetClipboard)}({kind})");
      }

      return false;
    }

    /// <summary>
    /// Mirrors SetClipboard. It returns null for an unknown kind, a failed clipboard read, or a
    /// buffer that was never set.
    /// </summary>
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
      catch (Exception e)
      {
        Logger.Add(e, $"{nameof(DocumentIO)}.{nameof(Paste)}({kind})");
      }

      return null;
    }

    /// <summary>
    /// Stores only the selected objects into a fresh node, so nothing is written when there is no
    /// document or the selection is empty.
    /// </summary>
    public bool Copy(ClipboardKind kind)
    {
      if (Document == null)  return false;
      if (Document.Objects.SelectedCount == 0)
        return false;

      var node = Node.Create("Clipboard");
      Document.Store(node, FileContents.SelectedObjects);

      var bytes = IO.WriteNodeToByteArray(node);

      return SetClipboard(kind, bytes);
    }

    /// <summary>
    /// Replaces Document with a new document built from the clipboard bytes rather than merging
    /// them into the current one. It returns false for an empty buffer or bytes that cannot be read
    /// as a node.
    /// </summary>
    public bool Paste(ClipboardKind kind)
    {
      var bytes = GetClipboard(kind);
      if (bytes == null || bytes.Length == 0)
        return false;

      var reader = IO.ReadNodeFromByteArray(bytes);
      if (reader == null)
        return false;

      Document = new Document(reader);

      return true;
    }

    private static byte[] _localClipboard;
    private byte[] _instanceClipboard;

    #endregion

    #region Open methods

    public bool Open(IEnumerable<Document> blockingList = null, Action<Document> blockingCallback = null)
    {
      var path = ShowOpenDialog(Window, null, null);
      return Open(path, blockingList, blockingCallback);
    }

    /// <summary>
    /// If the path is already open in one of the blocking documents (compared case-insensitively),
    /// the callback gets that document and nothing is loaded. Otherwise the extension chooses the
    /// loader. Only .gh, .ghx and .ghz files go into the recent-files list; autosave and backup
    /// files instead get an overwrite warning, which AllowOverwrite shows on the next Save.
    /// </summary>
    public bool Open(string path, IEnumerable<Document> blockingList = null, Action<Document> blockingCallback = null)
    {
      if (string.IsNullOrWhiteSpace(path))
        return false;

      try
      {
        if (blockingList != null)
        {
          foreach (var doc in blockingList)
          {
            if (string.Equals(doc.File.Path, path, StringComparison.OrdinalIgnoreCase))
            {
              blockingCallback?.Invoke(doc);
              return false;
            }
          }
        }

        // The extension is lower-cased, so for example "Model.GHZ" still matches the .ghz case.
        var extension = Path.GetExtension(path).ToLowerInvariant();
        switch (extension)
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
            throw new InvalidOperationException("Unrecognised file extension: " + Path.GetExtension(path));
        }

        if (Document == null)
          return false;

        return true;
      }
      catch (Exception e)
      {
        if (ReportErrors)
        {
          ShowOpenError(e);
          return false;
        }

        throw;
      }
    }

    /// <summary>
    /// Upgrades each legacy object into one or more new objects, and records for every family
    /// member that carried its old instance id how that old id maps to the new one. Wires are
    /// rebuilt only when both ends map to parameters, and the id map is applied after all
    /// connections exist. Dictionary.Add throws if two members carry the same old id.
    /// </summary>
    private bool Open1(string path)
    {
      var temp = Grasshopper1.Instance.CreateDocument(path);
      if (temp == null)
        return false;

      var doc = Document.NewInertDocument();

      var parameters = new Dictionary<Guid, IParameter>();
      var idmap      = new Dictionary<Guid, Guid>();

      foreach (var legacyObject in temp.Objects)
      {
        var upgrades = legacyObject.Upgrade();

        foreach (var upgraded in upgrades)
        {
          doc.Objects.Add(upgraded);

          foreach (var member in upgraded.EntireFamily)
          {
            var originalId = member.CustomValues.Get("Grasshopper1InstanceId", Guid.Empty);
            if (originalId == Guid.Empty)
              continue;

            // The marker value is removed once it has been read, so it is not stored with the
            // upgraded object.
            member.CustomValues.Delete("Grasshopper1InstanceId");
            idmap.Add(originalId, member.InstanceId);

            if (member is IParameter par)
              parameters.Add(originalId, par);
          }
        }
      }

      foreach (var wire in temp.Wires)
      {
        if (parameters.TryGetValue(wire.Source, out var src) && parameters.TryGetValue(wire.Target, out var dst))
        {
          Connections.Connect(src, dst, (ActionList)null);
        }
      }

      doc.Objects.ApplyIdMap(idmap);

      Document = doc;
      return true;
    }

    /// <summary>
    /// Always returns true. A failure to read or convert the archive comes back as an exception to
    /// the calling Open.
    /// </summary>
    private bool Open2(string path)
    {
      Archive archive;

      using (Logger.MeasureSpan("Read archive from file."))
      {
        archive = Archive.Read(path);
      }

      using (Logger.MeasureSpan("Deserialise document from archive."))
      {
        ArchiveToDocument(archive);
      }

      return true;
    }

    /// <summary>
    /// The Grasshopper 2 filter comes first and is selected by default. The backup and autosave
    /// filters let those files be opened directly, and Open then gives them overwrite warnings.
    /// </summary>
    public static string ShowOpenDialog(Window window, string title, string pathHint)
    {
      window = window ?? UI.Editor.ThisOrRhino;

      var ghdoc = new OpenFileDialog();
      ghdoc.Filters.Add(new FileFilter("Grasshopper 2", G2ZipExtension));
      ghdoc.Filters.Add(new FileFilter("Grasshopper 1", G1BinaryExtension, G1XmlExtension));
      ghdoc.Filters.Add(new FileFilter("Backup Files", G2BackupExtension));
      ghdoc.Filters.Add(new FileFilter("Autosave Files", G2AutoSaveExtension));
      ghdoc.CurrentFilterIndex = 0;
      ghdoc.Title              = title ?? "Open a Grasshopper file";

      if (pathHint != null)
        ghdoc.FileName = pathHint;

      if (ghdoc.ShowDialog(window) == DialogResult.Ok)
        return ghdoc.FileName;

      return null;
    }

    public void Examine()
    {
      var path = ShowOpenDialog(Window, "Examine a Grasshopper file", null);
      Examine(path, false);
    }

    public void Examine(string path, bool useConsole)
    {
      var exm = new Examiner(path);
      if (useConsole)
        exm.ShowInConsole();
      else
        exm.ShowInUi();
    }

    #endregion

    /// <summary>
    /// Pairs stored object nodes by identity instead of by position. Two "blob" nodes match when
    /// both hold an "obj" child whose "id" and "__ioid" values are equal. Nodes that do not have
    /// this shape are passed to the base matcher.
    /// </summary>
    public sealed class ObjectNodeMatcher : NodeMatcher
    {
      public override bool Find(Node baseNode, IReadOnlyList<Node> potentialMatches, out int matchingIndex)
      {
        if (IsObjectNode(baseNode, out var guid, out var ioid))
        {
          for (int i = 0; i < potentialMatches.Count; i++)
          {
            if (IsObjectNode(potentialMatches[i], out var guid2, out var ioid2) && guid == guid2 && ioid == ioid2)
            {
              matchingIndex = i;
              return true;
            }
          }

          // A node that has the object shape but no partner is reported as unmatched; the base
          // matcher is not tried for it.
          matchingIndex = -1;
          return false;
        }
        else
        {
          return base.Find(baseNode, potentialMatches, out matchingIndex);
        }
      }

      private static bool IsObjectNode(Node node, out Guid guid, out Guid ioid)
      {
        if (node.Name.IsIndexed && node.Name.Label == "blob" && node.HasItem("name") && node.HasItem("kind"))
        {
          var obj = node.FindNode("obj");
          if (obj != null)
          {
            if (obj.HasItem("id") && obj.HasItem("__ioid"))
            {
              guid = obj.Guid128("id");
              ioid = obj.Guid128("__ioid");
              return true;
            }
          }

        }

        guid = default;
        ioid = default;
        return false;
      }
    }

    /// <summary>
    /// Used as the subject of the error explanations, so on any other platform the message reads
    /// "The OS claims…".
    /// </summary>
    private static string OS
    {
      get
      {
        if (Rhino.Runtime.HostUtils.RunningOnWindows)
          return "Windows";
        if (Rhino.Runtime.HostUtils.RunningOnOSX)
          return "Mac OS";
        return "The OS";
      }
    }

    /// <summary>
    /// File-not-found and directory-not-found are derived from IOException, so they must be tested
    /// before the general IOException branch, or they would get its vaguer message. Invalid data
    /// stands apart from IOException and marks an archive that could not be unpacked.
    /// </summary>
    private void ShowOpenError(Exception ex)
    {
      if (!ReportErrors)
        return;

      if (ex is UnauthorizedAccessException ex1)
      {
        new Error("File Open Error", ex1)
        {
          Explanation = OS + " prevented Grasshopper from accessing this particular file.",
          Suggestions = "Close whatever program is currently blocking this file, or copy/move the file to a different location.",
        }.ShowModal();
      }
      else if (ex is FileNotFoundException ex2)
      {
        new Error("File Open Error", ex2)
        {
          Explanation = OS + " claims this particular file does not exist, although it is possible it was deleted before Grasshopper tried to access it.",
          Suggestions = "If the file does exist, copy or move it to a different location.",
        }.ShowModal();
      }
      else if (ex is DirectoryNotFoundException ex3)
      {
        new Error("File Open Error", ex3)
        {
          Explanation = OS + " claims the directory containing this file does not exist, although it is possible it was deleted before Grasshopper tried to access it.",
          Suggestions = "If the directory does exist, copy or move the file to a different location.",
        }.ShowModal();
      }
      else if (ex is System.Security.SecurityException ex4)
      {
        new Error("File Open Error", ex4)
        {
          Explanation = OS + " claims this particular file has security issues and will not allow Grasshopper to open it.",
          Suggestions = "Copy or move the file to a safe location, or delete the file if you do not trust its source.",
        }.ShowModal();
      }
      else if (ex is IOException ex5)
      {
        new Error("File Open Error", ex5)
        {
          Explanation = OS + " triggered a somewhat non-specific IO error when Grasshopper tried to open this file.",
          Suggestions = "Copy or move the file to a different location.",
        }.ShowModal();
      }
      else if (ex is InvalidDataException ex6)
      {
        new Error("File Read Error", ex6)
        {
          Explanation = "The file appears to be damaged, Grasshopper is unable to unpack it.",
          Suggestions = "Copy the file, change the extension to *.zip and try to open it manually to check whether it is corrupted.",
        }.ShowModal();
      }
      else
      {
        var error = new Error("File Open Error", ex);
        error.ShowModal();
      }
    }

    /// <summary>
    /// Uses the same branch order as ShowOpenError, for the same reason: the specific IOException
    /// subclasses are tested before IOException itself.
    /// </summary>
    private void ShowSaveError(Exception ex)
    {
      if (!ReportErrors) return;

      if (ex is UnauthorizedAccessException ex1)
      {
        new Error("File Save Error", ex1)
        {
          Explanation = OS + " prevented Grasshopper from accessing this particular location.",
          Suggestions = "Close whatever program is currently blocking this location, or save the file to a different location.",
        }.ShowModal();
      }
      else if (ex is DirectoryNotFoundException ex2)
      {
        new Error("File Save Error", ex2)
        {
          Explanation = OS + " claims the directory does not exist, although it is possible it was deleted before Grasshopper tried to access it.",
          Suggestions = "If the directory does exist, save the file to a different location.",
        }.ShowModal();
      }
      else if (ex is System.Security.SecurityException ex3)
      {
        new Error("File Save Error", ex3)
        {
          Explanation = OS + " claims this particular location has security issues and will not allow Grasshopper to save to it.",
          Suggestions = "Save the file to a safe location.",
        }.ShowModal();
      }
      else if (ex is IOException ex4)
      {
        new Error("File Save Error", ex4)
        {
          Explanation = OS + " triggered a somewhat non-specific IO error when Grasshopper tried to save this file.",
          Suggestions = "Save the file to a different location.",
        }.ShowModal();
      }
      else
      {
        var error = new Error("File Write Error", ex);
        error.ShowModal();
      }
    }

    #region Save methods

    /// <summary>
    /// Sandbox mode refuses autosave and backup targets outright. The backup method is worked out
    /// in steps: Default becomes the document's setting, and if that is also Default it becomes
    /// None. UserFolder drops to SameFolder when that folder cannot be ensured. The backup copy of
    /// the existing file is made before the new archive is written. A failed copy is only logged,
    /// for instance on a first save when the file does not exist yet, and the write still goes
    /// ahead.
    /// </summary>
    private bool DocumentToGhzFile(string file, FileContents contents, BackupMethod method, string stampFormat)
    {
      if (Settings.SandBox)
      {
        var extension = Path.GetExtension(file).ToLowerInvariant();
        if (extension == G2AutoSaveExtension || extension == G2BackupExtension)
          return false;
      }

      Archive archive;
      using (Logger.MeasureSpan("Serialise document to archive."))
      {
        archive = DocumentToArchive(file, Compression.Zip, contents);
      }

      Logger.Add(Level.Info, "Document serialised to archive.");

      if (method == BackupMethod.Default)
      {
        method = Document.File.BackupMethod;
        if (method == BackupMethod.Default)
          method = BackupMethod.None;
      }

      if (method == BackupMethod.UserFolder && !Document.File.EnsureSaveBackupFolder())
        method = BackupMethod.SameFolder;

      Logger.Add(Level.Info, $"Save method resolved as {method}.");

      if (stampFormat == null)
        stampFormat = Document.File.BackupTimestampWithFallback;

      // This check comes after serialisation, so the prompt, when shown, appears just before
      // anything is written.
      if (!SandBoxAllowsSave(file)) return false;

      using (Logger.MeasureSpan("Write archive to file."))
      {
        switch (method)
        {
          case BackupMethod.SameFolder:
          case BackupMethod.ChildFolder:
          case BackupMethod.UserFolder:
            if (!Settings.SandBox)
            {
              var backup = ResolvePath(file, method, stampFormat);
              TryCopyFile(file, backup, false);
            }
            return TryWriteFile(archive, file);

          default:
            return TryWriteFile(archive, file);
        }
      }
    }

    /// <summary>
    /// Preview, settings, viewport and canvas flags are cleared, so an SML export holds only the
    /// document tree and never the images. Errors are logged and turned into a false return, which
    /// Export passes back unchanged.
    /// </summary>
    private bool DocumentToSmlFile(string file, FileContents contents)
    {
      contents &= unchecked(~FileContents.Preview);
      contents &= unchecked(~FileContents.Settings);
      contents &= unchecked(~FileContents.Viewport);
      contents &= unchecked(~FileContents.Canvas);

      Archive archive;
      using (Logger.MeasureSpan("Serialise document to archive."))
      {
        archive = DocumentToArchive(file, Compression.Sml, contents);
      }

      Logger.Add(Level.Info, "Document serialised to archive.");

      if (!SandBoxAllowsSave(file)) return false;

      using (Logger.MeasureSpan("Write archive to sml."))
      {
        try
        {
          var root = archive.GetRoot("Document.root");
          if (root == null)
            return false;

          var writer = new SmlWriter(" ");
          ((ISml)root).Write(writer);
          File.WriteAllText(file, writer.ToString());
          return true;
        }
        catch (Exception e)
        {
          Logger.Add(e, "DocumentIO.TryWriteFile()");
          return false;
        }
      }
    }

    /// <summary>
    /// Returns false only when sandbox mode is on, the file exists, the path has not yet been
    /// approved and the user answers No. In every other case the path is added to the approved set
    /// and true is returned. The prompt is shown through the application's Invoke.
    /// </summary>
    private static bool SandBoxAllowsSave(string file)
    {
      // Prevent FILEDESTROYING in sandbox mode
      if (Settings.SandBox && File.Exists(file) && !_sandBoxVerifiedPaths.Contains(file) &&
          Application.Instance.Invoke(() => MessageBox.Show
          (
          "Files may not be overwritten in Sandbox mode without express permission. Do you wish to grant that permission for this particular file path:"
          + Environment.NewLine + file + Environment.NewLine + Environment.NewLine + "Clicking 'Yes' means you will not be asked again for this file. Note that the file backup mechanism is also disabled while in Sandbox.",
          "File Overwrite Warning", MessageBoxButtons.YesNo, MessageBoxType.Question, MessageBoxDefaultButton.No)) == DialogResult.No)
          {
            return false;
          }
          _sandBoxVerifiedPaths.Add(file);
          return true;
    }

    /// <summary>
    /// Builds "name stamp.ext" in the backup folder, and adds "(1)", "(2)" and so on until the name
    /// is unused. For example, "b.ghz" with stamp text "S" tries "b S.ghbackup" and then "b
    /// S(1).ghbackup". Only the exact lower-case ".ghz" is switched to the backup extension. The
    /// stamp comes from the existing file's last write time, or from the current time if that read
    /// throws.
    /// </summary>
    private string ResolvePath(string file, BackupMethod method, string stampFormat)
    {
      // Unpackage the original path into everything necessary for construction of a backup path
      var folder    = ResolveFolder(method, file);
      var name      = Path.GetFileNameWithoutExtension(file);
      var ext       = Path.GetExtension(file);
      if (string.Equals(ext, G2ZipExtension))
        ext = G2BackupExtension;

      string time;
      try
      {
        time = File.GetLastWriteTime(file).ToString(stampFormat);
      }
      catch
      {
        time = DateTime.Now.ToString(stampFormat);
      }

      // Make sure to avoid stomping over existing backups, we will number the filenames sequentially
      for (var i = 0; i < int.MaxValue; i++)
      {
        var partname = name + " " + time;

        if (i > 0)
          partname += string.Format("({0})", i);

        partname += ext;

        var path = Path.Combine(folder, partname);
        if (!File.Exists(path))
          return path;
      }

      throw new InvalidProgramException("Could not generate a suitable, unused backup name.");
    }

    /// <summary>
    /// SameFolder keeps the file's own folder. ChildFolder adds a "Grasshopper Backups" subfolder,
    /// so "C:\a\b.ghz" gives "C:\a\Grasshopper Backups\". UserFolder uses the document's setting,
    /// or falls back to a Backups folder under roaming app data. A failure to create the folder is
    /// only logged, and the later copy then fails and logs in turn.
    /// </summary>
    private string ResolveFolder(BackupMethod method, string file)
    {
      var folder = Path.GetDirectoryName(file);

      if (method == BackupMethod.ChildFolder)
      {
        if (!folder.EndsWith(Path.DirectorySeparatorChar.ToString()))
          folder += Path.DirectorySeparatorChar;

        folder += "Grasshopper Backups" + Path.DirectorySeparatorChar;
      }
      else if (method == BackupMethod.UserFolder)
      {
        folder = Document?.File.BackupUserFolder;
        if (string.IsNullOrWhiteSpace(folder))
          folder = Folders.RoamingAppDataFolder + "Backups" + Path.DirectorySeparatorChar;
      }

      try
      {
        if (!Directory.Exists(folder))
          Directory.CreateDirectory(folder);
      }
      catch (Exception e)
      {
        Logger.Add(e, $"DocumentIO.{nameof(ResolveFolder)}()…'{folder}'");
      }

      return folder;
    }

    private static bool TryCopyFile(string from, string to, bool overwrite)
    {
      try
      {
        File.Copy(from, to, overwrite);
        return true;
      }
      catch (Exception e)
      {
        Logger.Add(e, $"DocumentIO.{nameof(TryCopyFile)}()");
        return false;
      }
    }

    /// <summary>
    /// The exception is rethrown, not swallowed, so SaveCopy's handler can show the save error
    /// dialog.
    /// </summary>
    private static bool TryWriteFile(Archive archive, string file)
    {
      try
      {
        archive.Write(file);
        return true;
      }
      catch (Exception e)
      {
        Logger.Add(e, $"DocumentIO.{nameof(TryWriteFile)}()");
        throw;
      }
    }

    /// <summary>
    /// The document tree is always written. The plugin list and the canvas and viewport images are
    /// added only when their content flags are set, and the plugin list follows the
    /// selected-objects flag.
    /// </summary>
    private Archive DocumentToArchive(string location, Compression compression, FileContents contents)
    {
      var archive = new Archive(location)
      {
        Compression = compression,
      };

      WriteDocument(archive, location, contents);
      if (contents.HasFlag(FileContents.Plugins))
        WritePluginList(archive, contents.HasFlag(FileContents.SelectedObjects));
      if (contents.HasFlag(FileContents.Canvas))
        WriteCanvasImage(archive);
      if (contents.HasFlag(FileContents.Viewport))
        WriteViewportImage(archive);

      return archive;
    }

    private void WriteDocument(Archive archive, string file, FileContents contents)
    {
      var node = Node.Create("Document");
      // The target location is put on the node's shared data before storing, so the stored tree
      // carries the path it is being written to.
      node.Shared.Path = file;
      Document.Store(node, contents);

      archive.AddRoot("Document.root", node);

      if (RetainRoot)
        DocumentRoot = node;
    }

    /// <summary>
    /// Gives one line per distinct plugin, made of the id, the version in parentheses padded to 24
    /// characters, and the quoted name. The lines are sorted, and any line starting with eight
    /// zeros has that prefix replaced by "STANDARD". An empty document writes no Plugins.txt entry
    /// at all.
    /// </summary>
    private void WritePluginList(Archive archive, bool selectedOnly)
    {
      if (Document.Objects.Count == 0) return;

      var plugins = new Dictionary<Guid, string>();
      foreach (var obj in Document.Objects.Objects)
      {
        if (selectedOnly && !obj.Selected) continue;

        var plugin = PluginServer.FindPluginForObject(obj);

        if (plugins.ContainsKey(plugin.Id)) continue;

        var version = $"({plugin.Version})".PadRight(24);
        var identity = $"\"{plugin.Nomen.Name}\"";
        plugins.Add(plugin.Id, $"{plugin.Id} {version} {identity}");
      }

      var lines = plugins.Values.ToArray();
      Array.Sort(lines);
      for (int i = 0; i < lines.Length; i++)
      {
        const string bullshit = "00000000";
        if (lines[i].StartsWith(bullshit))
          lines[i] = "STANDARD" + lines[i].Substring(bullshit.Length);
      }

      archive.AddText("Plugins.txt", string.Join(Environment.NewLine, lines));
    }

    /// <summary>
    /// Uses the cached thumbnail when there is one. Otherwise it renders one only if this document
    /// is the one shown on the editor canvas, and caches the result on the file. With no image,
    /// nothing is added.
    /// </summary>
    private void WriteCanvasImage(Archive archive)
    {
      var bitmap = Document.File.Thumbnail;
      if (bitmap == null)
      {
        if (Document == UI.Editor.Instance?.Canvas?.Document)
        {
          Document.File.Thumbnail = UI.Editor.Instance?.Canvas?.DrawToBitmap();
          bitmap = Document.File.Thumbnail;
        }
      }
      if (bitmap == null) return;

      using (var stream = new MemoryStream())
      {
        bitmap.Save(stream, ImageFormat.Png);
        archive.AddData("canvas.png", stream.ToArray());
      }
    }

    /// <summary>
    /// Captures the active host viewport. Any exception, such as having no active document or view,
    /// is swallowed, so the archive simply has no viewport image.
    /// </summary>
    private void WriteViewportImage(Archive archive)
    {
      try
      {
        var bitmap = Rhino.RhinoDoc.ActiveDoc.Views.ActiveView.CaptureToBitmap();
        if (bitmap == null)
          return;

        using (var stream = new MemoryStream())
        {
          bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
          archive.AddData("viewport.png", stream.ToArray());
        }

        bitmap.Dispose();
      }
      catch
      {
      }
    }

    #endregion

    #region Extraction methods

    /// <summary>
    /// The new document's file path is set to the archive's location, so a later Save writes back
    /// to the same file.
    /// </summary>
    private void ArchiveToDocument(Archive archive)
    {
      var node = archive.GetRoot("document.root");

      if (RetainRoot)
        DocumentRoot = node;

      var document = new Document(node)
      {
        File =
        {
          Path = archive.Location,
        },
      };

      Document = document;
    }

    /// <summary>
    /// Reads only entries that pass the filter, prefers PNG over JPG, and returns null when neither
    /// is present or reading fails.
    /// </summary>
    public static Bitmap TryHarvestViewportThumbnail(string file)
    {
      try
      {
        // NOTE: we will let this operation run to its conclusion, the filter simply makes it quicker.
        var archive = Archive.Read(file, FilterViewport);

        var pngData = archive.GetData("viewport.png");
        if (pngData != null)
          return new Bitmap(pngData);

        var jpgData = archive.GetData("viewport.jpg");
        if (jpgData != null)
          return new Bitmap(jpgData);
      }
      catch (Exception e)
      {
        Logger.Add(e, "DocumentIO.TryHarvestViewportThumbnail()");
      }

      return null;
    }

    /// <summary>
    /// Works the same as the viewport version, but for the canvas image entries.
    /// </summary>
    public static Bitmap TryHarvestCanvasThumbnail(string file)
    {
      try
      {
        // NOTE: we will let this operation run to its conclusion, the filter simply makes it quicker.
        var archive = Archive.Read(file, FilterCanvas);

        var pngData = archive.GetData("canvas.png");
        if (pngData != null)
          return new Bitmap(pngData);

        var jpgData = archive.GetData("canvas.jpg");
        if (jpgData != null)
          return new Bitmap(jpgData);
      }
      catch (Exception e)
      {
        Logger.Add(e, "DocumentIO.TryHarvestCanvasThumbnail()");
      }

      return null;
    }

    /// <summary>
    /// The entry-name checks ignore case, so "Viewport.PNG" also passes.
    /// </summary>
    private static bool FilterViewport(string entry) => string.Equals(entry, "viewport.png", StringComparison.OrdinalIgnoreCase) || string.Equals(entry, "viewport.jpg", StringComparison.OrdinalIgnoreCase);
    private static bool FilterCanvas  (string entry) => string.Equals(entry, "canvas.png",   StringComparison.OrdinalIgnoreCase) || string.Equals(entry,   "canvas.jpg", StringComparison.OrdinalIgnoreCase);

    #endregion
  }
}
