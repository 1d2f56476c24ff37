using System;
using System.IO;
using System.Threading;
using Eto.Forms;
using Eto.Drawing;
using Grasshopper.Diagnostics;
using Grasshopper.UI;

namespace Grasshopper.Doc
{
  /// <summary>
  /// Defines a set of file management tools for Grasshopper files.
  /// </summary>
  public class FileUtility
  {
    readonly Document _document;
    Bitmap _thumbnail;
    string _path;
    /// <summary>
    /// Starts as a fresh Guid so that no caller-supplied process id matches it before the first
    /// successful autosave.
    /// </summary>
    Guid _lastAutosaveId=Guid.NewGuid();

    /// <summary>
    /// Create a new file management tool for a specific document.
    /// </summary>
    /// <param name="document">Document to manage.</param>
    /// <exception cref="ArgumentNullException">When <paramref name="document"/> is <c>null</c>.</exception>
    public FileUtility(Document document)
    {
      _document = document ?? throw new ArgumentNullException(nameof(document));

      // A new utility makes no backup files until a method is chosen.
      BackupMethod = BackupMethod.None;

      // Null timestamp means BackupTimestampWithFallback supplies the default pattern.
      BackupTimestamp = null;
      BackupUserFolder = null;
    }

    /// <summary>
    /// Gets a value indicating whether the document has a file path associated with it.
    /// </summary>
    public bool HasPath
    {
      // An empty string still counts as a path here, although Directory and FileName treat it as
      // absent.
      get { return Path != null; }
    }

    /// <summary>
    /// Gets or sets the current file path for this document.
    /// </summary>
    public string Path
    {
      get { return _path; }
      set
      {
        // Ordinal comparison, so paths differing only in letter case are stored as a change.
        if (string.Equals(_path, value, StringComparison.Ordinal))
        {
          return;
        }

        _path = value;
      }
    }

    /// <summary>
    /// Gets a valid directory path where the current document was sourced from and would be saved to.
    /// </summary>
    public string Directory
    {
      get
      {
        string p = Path;
        // Unsaved documents yield an empty string rather than null, so callers can concatenate
        // without checks.
        if (string.IsNullOrWhiteSpace(p))
          return string.Empty;

        return System.IO.Path.GetDirectoryName(p);
      }
    }

    /// <summary>
    /// Gets the filename (without extension) of the current source or destination path.
    /// </summary>
    public string FileName
    {
      get
      {
        string p = Path;
        if (string.IsNullOrWhiteSpace(p))
          return string.Empty;

        return System.IO.Path.GetFileNameWithoutExtension(p);
      }
    }

    /// <summary>
    /// Gets or sets the current file overwrite warning.
    /// Use this if you ever need to override the default file overwrite warning.
    /// </summary>
    public string FileOverwriteWarning { get; set; }

    /// <summary>
    /// Gets the standard user interface display text for the current document.
    /// </summary>
    public string DisplayText
    {
      get
      {
        // An empty document reports this text even when it has a path or is modified.
        if (_document.IsEmpty)
          return "empty document";

        // The asterisk marks unsaved changes, e.g. "Bridge*".
        string modified = _document.Modified ? "*" : string.Empty;
        string filename = "unnamed";
        if (HasPath)
          filename = FileName;

        return filename + modified;
      }
    }

    /// <summary>
    /// Gets or sets the document thumbnail.
    /// </summary>
    public Bitmap Thumbnail
    {
      get { return _thumbnail; }
      set
      {
        // Assigning the same bitmap again must not dispose it, or the property would keep a
        // disposed image.
        if (ReferenceEquals(_thumbnail, value))
          return;

        // The previous bitmap is disposed here, so a caller must not keep using an image after
        // replacing it.
        _thumbnail?.Dispose();
        _thumbnail = null;
        _thumbnail = value;
      }
    }

    /// <summary>
    /// Gets or sets the current method for the creation of backup files.
    /// </summary>
    public BackupMethod BackupMethod { get; set; }


    /// <summary>
    /// Gets or sets the current timestamp formatting for the creation of backup files.
    /// </summary>
    public string BackupTimestamp { get; set; }

    /// <summary>
    /// Gets <see cref="BackupTimestamp"/> with a fallback value in case the former is <c>null</c>.
    /// </summary>
    public string BackupTimestampWithFallback
    {
      get
      {
        string g = BackupTimestamp;
        // Whitespace-only formats also fall back, because they would produce a blank suffix.
        if (string.IsNullOrWhiteSpace(g))
          return "(yyyy-MM-dd HHmm)";

        return g;
      }
    }

    /// <summary>
    /// Gets or sets the current folder path for custom backup files.
    /// </summary>
    public string BackupUserFolder { get; set; }


    /// <summary>
    /// Prompt the user for a new backup timestamp suffix formatting template.
    /// </summary>
    /// <returns>True if the user has specified a new timestamp formatting template; False if they cancelled the dialog.</returns>  
    public bool SpecifyNewTimestampFormat()
    {
      // Captured before editing so Escape can restore it and the return value can compare against
      // it.
      var oldFormat = BackupTimestampWithFallback;

      var messageLabel = new Label
      {
        Text = "Formatting template for date and time suffix on backup file names."
      };

      var helpLabel = new Label
      {
        Text = $"  yy → Two digit year.{Environment.NewLine}yyyy → Four digit year.{Environment.NewLine}  MM → Number of the month between 01 and 12.{Environment.NewLine} MMM → Month name (short).{Environment.NewLine}MMMM → Month name (full).{Environment.NewLine}  dd → Day of the month between 01 and 31.{Environment.NewLine} ddd → Week day name (short).{Environment.NewLine}dddd → Week day name (full).{Environment.NewLine}  hh → Hour in 12-hour clock format.{Environment.NewLine}  HH → Hour in 24-hour clock format.{Environment.NewLine}  mm → Minute between 00 and 59.{Environment.NewLine}  ss → Second between 00 and 59.{Environment.NewLine}  tt → AM/PM designator.{Environment.NewLine}   K → Time zone information.{Environment.NewLine} \"…\" → Substring delimiter.{Environment.NewLine}   \\ → Escape character.",
        ToolTip = "Some common custom formatting tags to refresh your memory. " + Environment.NewLine +
                  "Search the interwebs for 'Custom date and time format strings' if you wish to know more about valid formatting rules." + Environment.NewLine +
                  "Do be careful not to include any charactes which are disallowed as part of filenames on your current Operating System.",
        TextAlignment = TextAlignment.Left,
        Font = StandardFonts.Mono(FontSize.Normal, FontStyle.None)
      };

      var formatField = new TextBox
      {
        Text = oldFormat,
        ToolTip = "ENTER to accept, ESCAPE to revert to the old formatting.",
        Font = StandardFonts.Mono(FontSize.Normal, FontStyle.None),
        TextAlignment = TextAlignment.Center
      };

      var previewLabel = new Label
      {
        ToolTip = "Current formatting in action.",
        Font = StandardFonts.Mono(FontSize.Normal, FontStyle.None),
        TextAlignment = TextAlignment.Center
      };

      // Reports validity through an out parameter; when invalid, the label shows the error text in
      // place of a preview.
      void UpdatePreview(out bool valid)
      {
        string format = formatField.Text;
        try
        {
          // The literal checked here is two backslashes, so a single backslash escape in the
          // format is still allowed.
          if (format.Contains("\\\\")) throw new Exception("Slashes are incompatible with file paths.");
          if (format.Contains("/")) throw new Exception("Slashes are incompatible with file paths.");
          if (format.Contains("|")) throw new Exception("Bars are incompatible with file paths.");
          if (format.Contains(":")) throw new Exception("Colons are incompatible with file paths.");
          if (format.Contains("*")) throw new Exception("Asterisks are incompatible with file paths.");
          if (format.Contains("?")) throw new Exception("Question marks are incompatible with file paths.");
          if (format.Contains("%")) throw new Exception("Percent symbols are incompatible with file paths.");

          // DateTime.ToString throws FormatException on malformed patterns, which lands in the
          // catch below.
          var preview = DateTime.UtcNow.ToString(format);
          previewLabel.Text = preview;

          // Restores the normal look after an earlier error turned the label red and bold.
          previewLabel.TextColor = messageLabel.TextColor;
          previewLabel.BackgroundColor = messageLabel.BackgroundColor;
          previewLabel.Font = StandardFonts.Mono(FontSize.Normal, FontStyle.None);

          valid = true;
        }
        catch (Exception e)
        {
          previewLabel.Text = e.Message;

          previewLabel.TextColor = OpenColor.Red1;
          previewLabel.BackgroundColor = OpenColor.Red8;
          previewLabel.Font = StandardFonts.Mono(FontSize.Normal, FontStyle.Bold);

          valid = false;
        }
      }

      var stackLayout = new StackLayout
      {
        Padding = 10,
        Spacing = 10,
        Orientation = Orientation.Vertical
      };
      stackLayout.Items.Add(new StackLayoutItem(messageLabel, HorizontalAlignment.Stretch, false));
      stackLayout.Items.Add(new StackLayoutItem(formatField, HorizontalAlignment.Stretch, false));
      stackLayout.Items.Add(new StackLayoutItem(previewLabel, HorizontalAlignment.Stretch, false));
      // Only the help text expands, so extra dialog height goes to it.
      stackLayout.Items.Add(new StackLayoutItem(helpLabel, HorizontalAlignment.Stretch, true));

      var form = new Dialog
      {
        Content = stackLayout,
        Title = "Backup Timestamp Formatting",
        ShowInTaskbar = false,
        Minimizable = false,
        Maximizable = false
      };

      // Create a timer that will keep ticking even if there's no further input from the user.
      var timer = new System.Threading.Timer(PaceOnce, null, 1000, 1000);
      void PaceOnce(object state)
      {
        // Label updates must run on the UI thread, hence the marshal through Application.Invoke.
        Application.Instance.Invoke(() => UpdatePreview(out _));
      }

      formatField.TextChanged += (_, __) =>
      {
        UpdatePreview(out bool valid);
        // Only valid formats are written through, so the property holds the last valid text typed.
        if (valid) BackupTimestamp = formatField.Text;
      };

      formatField.KeyDown += (_, e) =>
      {
        switch (e.Key)
        {
          // Enter
          case Keys.Enter:
            // Validation ensured in UI
            form.Close();
            break;

          // Escape
          case Keys.Escape:
            // Undoes every live change made by TextChanged during this session.
            BackupTimestamp = oldFormat;
            form.Close();
            break;
        }
      };

      form.ShowModal();

      // Stops further callbacks before disposal so no tick queues work against the closed dialog.
      timer.Change(-1, -1);
      timer.Dispose();

      // Compares against the fallback form, so clearing a custom format back to blank counts as a
      // change only if it differs from the default.
      return !string.Equals(BackupTimestampWithFallback, oldFormat);
    }


    /// <summary>
    /// Prompt the user for a new custom backup folder path.
    /// </summary>
    /// <returns>True if the user has specified a custom path; False if they cancelled the dialog.</returns>        
    public bool PickNewSaveBackupFolder()
    {
      var picker = new SelectFolderDialog
      {
        Title = "Specify a custom folder for file save backups."
      };

      string u = BackupUserFolder;
      try
      {
        // Preselects the previous folder only if it still exists; Exists can throw on malformed
        // paths, so the check sits in try.
        if (!string.IsNullOrWhiteSpace(u) && System.IO.Directory.Exists(u))
        {
          picker.Directory = u;
        }
      }
      catch (Exception ex)
      {
        Logger.Add(ex, $"Settings.{nameof(PickNewSaveBackupFolder)}()");
      }

      var result = picker.ShowDialog(Editor.ThisOrRhino);
      if (result == DialogResult.Ok)
      {
        BackupUserFolder = picker.Directory;
        Logger.Add(Level.Info, $"Custom backup folder set to: {picker.Directory}.");
        return true;
      }

      return false;
    }

    /// <summary>
    /// Returns true when a usable folder is already set, otherwise asks the user and returns their
    /// answer.
    /// </summary>
    internal bool EnsureSaveBackupFolder()
    {
      if (string.IsNullOrWhiteSpace(BackupUserFolder))
        return PickNewSaveBackupFolder();

      return System.IO.Directory.Exists(BackupUserFolder) || PickNewSaveBackupFolder();
    }

    /// <summary>
    /// Returns the full path where the autosave file would be saved.
    /// Autosave files are stored at the same location as the original
    /// document file, but with a different file extension.
    /// </summary>
    public string AutoSaveFilePath
    {
      get
      {
        try
        {
          // Get the file path. Unsaved files don't have this.
          string currentDocumentFilePath = Path;
          // Unsaved documents have no autosave location; null signals that to AutoSave.
          if (string.IsNullOrWhiteSpace(currentDocumentFilePath))
            return null;

          // Make sure the directory exists.
          string currentDocumentDirectory = System.IO.Path.GetDirectoryName(currentDocumentFilePath);
          // A document whose folder has vanished gets no autosave rather than an exception.
          if (!System.IO.Directory.Exists(currentDocumentDirectory))
            return null;

          // Create an autosave file path.
          string autoSaveFilePath = System.IO.Path.ChangeExtension(currentDocumentFilePath, ".ghautosave");

          return autoSaveFilePath;
        }
        catch
        {
          return null;
        }
      }
    }

    /// <summary>
    /// Attempts to autosave the current document if possible.
    /// If the document was recently saved, or if the type of autosave
    /// is disabled in the global settings, then this method does nothing.
    /// </summary>
    /// <param name="reason">The reason for the autosave.</param>
    public AutoSaveResult AutoSave(AutoSaveReason reason)
    {
      // A fresh id never matches the last one, so this overload is never skipped for repetition.
      return AutoSave(reason, Guid.NewGuid());
    }

    /// <summary>
    /// Calls sharing one processId autosave at most once; any exception becomes Failure.
    /// </summary>
    public AutoSaveResult AutoSave(AutoSaveReason reason, Guid processId)
    {
      try
      {
        return AutoSaveInternal(reason, processId);
      }
      catch
      {
        return AutoSaveResult.Failure;
      }
    }

    AutoSaveResult AutoSaveInternal(AutoSaveReason reason, Guid processId)
    {
      if (_lastAutosaveId == processId)
        return AutoSaveResult.IgnoredBecauseOfId;

      if (!Settings.IsAutoSaveReason(reason))
        return AutoSaveResult.IgnoredBecauseOfReason;

      string autoSaveFilePath = AutoSaveFilePath;
      if (string.IsNullOrWhiteSpace(autoSaveFilePath))
        return AutoSaveResult.IgnoredBecauseUnsaved;

      var io = new DocumentIO(_document, false, false, false);
      if (!io.SaveCopy(autoSaveFilePath, FileContents.Small, BackupMethod.Default, null))
        return AutoSaveResult.Failure;

      // Recorded only after a successful save, so a failed attempt can be retried with the same
      // id.
      _lastAutosaveId = processId;
      return AutoSaveResult.SaveAttempted;
    }

    /// <summary>
    /// Deletes an existing autosave file if it exists.
    /// </summary>
    public bool DeleteAutoSaveFile()
    {
      // Make sure we have a valid autosave file path and file extension.
      string autoSaveFilePath = AutoSaveFilePath;
      if (string.IsNullOrWhiteSpace(autoSaveFilePath))
        return false;

      // Delete the autosave file if it exists.
      if (!File.Exists(autoSaveFilePath))
        return false;

      // File.Delete can still throw if the file is locked or removed between the checks.
      File.Delete(autoSaveFilePath);
      return true;
    }

#region IO
    internal void Clear()
    {
      Path = null;
      FileOverwriteWarning = null;

      // Disposes directly instead of via Thumbnail, with the same effect of freeing the old image.
      _thumbnail?.Dispose();
      _thumbnail = null;
    }
    #endregion
  }
}
