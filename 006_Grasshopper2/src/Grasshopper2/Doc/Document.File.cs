/*
 * Tracks a document's file path and derives its display names, renders thumbnails and previews
 * from the document's object layout, and edits backup settings through modal dialogs. Autosaves go
 * either straight to disk or through at most one background loop that keeps only the newest queued
 * archive, coordinated by _autoSaveLock. FleetingCustomData is a lock-guarded store of named
 * values plus an unordered bag, and it can absorb another instance while taking both locks in a
 * fixed order.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

using Eto.Forms;

using GrasshopperIO.DataBase;

using Grasshopper2.Extensions;
using Grasshopper2.Parameters;

namespace Grasshopper2.Doc
{
  public class FileUtility
  {
    /// <summary>
    /// Owning document; the constructor rejects null, so every member may dereference it without
    /// checking.
    /// </summary>
    private readonly Document _document;

    /// <summary>
    /// Cached thumbnail; it is cleared whenever the undo stack raises Modified and is rebuilt
    /// lazily by the Thumbnail getter.
    /// </summary>
    private global::Eto.Drawing.Bitmap _thumbnail;
    private string _path;
    /// <summary>
    /// Set only once the document has an Undo object, so the getter keeps retrying the subscription
    /// until one exists and never attaches the handler twice.
    /// </summary>
    private bool _nukeThumbnailEventHandled;

    /// <summary>
    /// Newest archive waiting for the background writer; a later queue call replaces an unwritten
    /// one, so only the most recent state reaches disk. Guarded by _autoSaveLock together with
    /// _autoSavePath and _autoSaveWriting.
    /// </summary>
    private Archive _autoSavePending;
    private string _autoSavePath;
    /// <summary>
    /// True while a WritePendingAutoSaves loop is running; it stops a second loop from starting.
    /// </summary>
    private bool _autoSaveWriting;
    /// <summary>
    /// Starts as a random Guid, so the first autosave is not rejected as a repeat.
    /// </summary>
    private Guid _lastAutosaveId = Guid.NewGuid();
    private readonly object _autoSaveLock = new object();
    /// <summary>
    /// Most recent background loop; it starts as a completed task, so waiting before any queued
    /// save returns at once.
    /// </summary>
    private Task _autoSaveTask = Task.FromResult(0);

    public FileUtility(Document document)
    {
      _document = document ?? throw new ArgumentNullException(nameof(document));

      BackupMethod = BackupMethod.None;

      BackupTimestamp = null;

      BackupUserFolder = null;
    }

    public bool HasPath => Path != null;
    public string Path
    {
      get => _path;
      set
      {
        if (string.Equals(_path, value, StringComparison.Ordinal))
          return;

        _path = value;
      }
    }
    /// <summary>
    /// Empty string when no path is set.
    /// </summary>
    public string Directory
    {
      get
      {
        string path = Path;
        if (string.IsNullOrWhiteSpace(path))
          return string.Empty;

        return System.IO.Path.GetDirectoryName(path);
      }
    }
    /// <summary>
    /// The file name with no extension.
    /// </summary>
    public string FileName
    {
      get
      {
        string path = Path;
        if (string.IsNullOrWhiteSpace(path))
          return string.Empty;

        return System.IO.Path.GetFileNameWithoutExtension(path);
      }
    }

    public string FallbackName { get; set; }
    public string FileOverwriteWarning { get; set; }

    public string DisplayText
    {
      get
      {
        string parentPath = string.Empty;
        IDocumentParent parent = _document.Parent;
        if (parent != null)
        {
          Document parentDocument = null;
          if (parent is Components.Standard.Cluster parentCluster)
          {
            parentDocument = parentCluster.Document;
          }
          else if (parent is Components.Standard.Cluster.ClusterInnerDocumentParent clusterInnerDocumentParent)
          {
            parentDocument = clusterInnerDocumentParent.ParentObject.Document;
          }

          // Parents other than the two cluster kinds, and clusters without a document, give the
          // prefix "unnamed/".
          parentPath = parentDocument == null
            ? "unnamed/"
            : parentDocument.File.DisplayText + "/";
        }

        // Empty documents show no modified marker.
        if (_document.IsEmpty)
          return parentPath + "empty document";

        string modified = _document.Modified ? "*" : string.Empty;
        string fallbackName = string.IsNullOrWhiteSpace(FallbackName) ? "unnamed" : FallbackName;

        // A saved path wins over both the cluster label and FallbackName.
        if (HasPath)
          fallbackName = FileName;
        else if (parent is Components.Standard.Cluster || parent is Components.Standard.Cluster.ClusterInnerDocumentParent)
          fallbackName = "cluster";

        return parentPath + fallbackName + modified;
      }
    }

    public global::Eto.Drawing.Bitmap Thumbnail
    {
      get
      {
        // Subscribed lazily on first read, because Undo may not exist when the utility is
        // constructed.
        if (!_nukeThumbnailEventHandled)
          if (_document.Undo is { } undo)
          {
            _nukeThumbnailEventHandled = true;
            undo.Modified += (_, _) => _thumbnail = null;
          }

        // Null means the thumbnail was never built or was cleared by an undo change.
        if (_thumbnail == null)
          TryCreateThumbnail();

        return _thumbnail;
      }
      set
      {
        if (ReferenceEquals(_thumbnail, value))
          return;

        _thumbnail = value;
      }
    }

    /// <summary>
    /// Lays out every object so AttributeBounds is current, then fits the bounds into 500x300 and
    /// centres them. Example: bounds of 1000x300 give scale min(0.5, 1) = 0.5, a 500x150 drawing
    /// and slackY = 75.
    /// </summary>
    private void TryCreateThumbnail()
    {
      var skin = UI.Editor.Instance?.Canvas.Skin ?? UI.Skinning.Skin.Current;
      var screenColor = skin.Canvas.Foreground;

      var width = 500;
      var height = 300;

      var thumbnail = new global::Eto.Drawing.Bitmap(width, height, global::Eto.Drawing.PixelFormat.Format32bppRgba);
      using (var gfx = new global::Eto.Drawing.Graphics(thumbnail))
      {
        gfx.Clear(screenColor);

        try
        {
          foreach (IDocumentObject obj in _document.Objects.Forwards)
            obj.Attributes.Layout(skin.Shape);

          var boundingBox = _document.Objects.AttributeBounds;
          // Zero-sized bounds leave the plain background fill.
          if (boundingBox.Width > 0 && boundingBox.Height > 0)
          {
            float scale = Math.Min(thumbnail.Width / boundingBox.Width, thumbnail.Height / boundingBox.Height);

            var slackX = (thumbnail.Width - (boundingBox.Width * scale)) * 0.5f;
            var slackY = (thumbnail.Height - (boundingBox.Height * scale)) * 0.5f;

            var adjustX = slackX - (boundingBox.Left * scale);
            var adjustY = slackY - (boundingBox.Top * scale);

            gfx.TranslateTransform(adjustX, adjustY);
            gfx.ScaleTransform(scale);

            var context = Eto.Drawing.Context.CreateFromGraphics(gfx, screenColor);
            // Only active objects are drawn, although all of them were laid out.
            foreach (IDocumentObject obj in _document.Objects.ActiveObjects)
              obj.Attributes.Draw(context, skin);
          }
        }
        catch (Exception error)
        {
          Diagnostics.Logger.Add(error, nameof(FileUtility) + "." + nameof(TryCreateThumbnail) + "()");
        }
      }

      // Assigned even after a logged failure, so the getter does not retry until the next undo
      // change clears it.
      Thumbnail = thumbnail;
    }

    /// <summary>
    /// Draws all component shapes onto a fresh <see cref="global::Eto.Drawing.Bitmap"/> at the specified
    /// scale, padded with <paramref name="padding"/>. Wires between linked parameters are drawn in 70 %-opacity black.
    /// Returns <c>null</c> when the document is empty.  The caller owns the returned bitmap.
    /// </summary>
    public global::Eto.Drawing.Bitmap CreatePreview(float scale, int padding = 10)
    {
      // A zero or negative scale would give a degenerate image size and transform.
      if (scale <= 0f)
        throw new ArgumentOutOfRangeException(nameof(scale));

      var skin = UI.Editor.Instance?.Canvas.Skin ?? UI.Skinning.Skin.Current;

      foreach (IDocumentObject obj in _document.Objects.Forwards)
        obj.Attributes.Layout(skin.Shape);

      var bounds = _document.Objects.AttributeBounds;
      if (bounds.Width <= 0f || bounds.Height <= 0f)
        return null;

      // Example: bounds 200x100, scale 0.5 and padding 10 give a 120x70 image; Math.Max keeps each
      // side at least one pixel.
      int imgW = Math.Max(1, (int)Math.Ceiling(bounds.Width  * scale) + 2 * padding);
      int imgH = Math.Max(1, (int)Math.Ceiling(bounds.Height * scale) + 2 * padding);
      var result = new global::Eto.Drawing.Bitmap(imgW, imgH, global::Eto.Drawing.PixelFormat.Format32bppRgba);

      using (var gfx = new global::Eto.Drawing.Graphics(result))
      {
        global::Eto.Drawing.Color screenColor = skin.Canvas.Foreground;
        // Transparent background, because the skin colour is given alpha 0.
        gfx.Clear(screenColor.WithA(0f));

        try
        {
          // Moves the bounds' top-left corner to (padding, padding) in image pixels before
          // scaling.
          gfx.TranslateTransform(padding - bounds.Left * scale, padding - bounds.Top * scale);
          gfx.ScaleTransform(scale);

          using (var wirePen = new global::Eto.Drawing.Pen(new global::Eto.Drawing.Color(0f, 0f, 0f, 0.7f), 2f))
          {
            // Wires are drawn before the objects, so component shapes cover the wire ends. Wires
            // whose parameters are missing, or lack an outlet or inlet, are skipped.
            foreach (WireEnds wire in _document.Objects.AllWires)
            {
              IParameter source = _document.Objects.FindParameter(wire.Source);
              IParameter target = _document.Objects.FindParameter(wire.Target);
              if (source == null || target == null)
                continue;

              if (source.Attributes is not IParameterAttributes sourceAttribs || !sourceAttribs.HasOutlet)
                continue;

              if (target.Attributes is not IParameterAttributes targetAttribs || !targetAttribs.HasInlet)
                continue;

              new UI.Canvas.WireShapeDefault(sourceAttribs.Outlet, targetAttribs.Inlet).Draw(gfx, wirePen);
            }
          }

          var context = Eto.Drawing.Context.CreateFromGraphics(gfx, screenColor);
          foreach (IDocumentObject obj in _document.Objects.ActiveObjects)
            obj.Attributes.Draw(context, skin);
        }
        catch { }
      }

      return result;
    }

    /// <summary>
    /// The constructor sets this to None.
    /// </summary>
    public BackupMethod BackupMethod { get; set; }

    public string BackupTimestamp { get; set; }
    /// <summary>
    /// The fallback text is also a valid date and time format, so it can be previewed and applied
    /// as it stands.
    /// </summary>
    public string BackupTimestampWithFallback
    {
      get
      {
        string output = BackupTimestamp;
        if (string.IsNullOrWhiteSpace(output))
          return "(yyyy-MM-dd HHmm)";

        return output;
      }
    }

    /// <summary>
    /// User profile folder for backup file saving. This is uninitiated by default.
    /// The value may be null, the empty string, or any absolute folder path.
    /// </summary>
    public string BackupUserFolder { get; set; }

    /// <summary>
    /// Shows a modal editor that previews the format against the current UTC time. BackupTimestamp
    /// updates live on each valid edit; Escape restores the old value, while Enter or closing the
    /// window keeps the last valid one. Returns whether the effective format changed.
    /// </summary>
    public bool SpecifyNewTimestampFormat()
    {
      string oldFormat = BackupTimestampWithFallback;

      Label messageLabel = new Label { Text = "Formatting template for date and time suffix on backup file names."};

      Label canonicalLabel = new Label { Text =
        "  yy → Two digit year." + Environment.NewLine +
        "yyyy → Four digit year." + Environment.NewLine +

        "  MM → Number of the month between 01 and 12." + Environment.NewLine +
        " MMM → Month name (short)." + Environment.NewLine +
        "MMMM → Month name (full)." + Environment.NewLine +
        "  dd → Day of the month between 01 and 31." + Environment.NewLine +
        " ddd → Week day name (short)." + Environment.NewLine +
        "dddd → Week day name (full)." + Environment.NewLine +

        "  hh → Hour in 12-hour clock format." + Environment.NewLine +
        "  HH → Hour in 24-hour clock format." + Environment.NewLine +
        "  mm → Minute between 00 and 59." + Environment.NewLine +
        "  ss → Second between 00 and 59." + Environment.NewLine +
        "  tt → AM/PM designator." + Environment.NewLine +

        "   K → Time zone information." + Environment.NewLine +

        " \"…\" → Substring delimiter." + Environment.NewLine +
        "   \\ → Escape character."
      , ToolTip =
        "Some common custom formatting tags to refresh your memory. " + Environment.NewLine +
        "Search the interwebs for 'Custom date and time format strings' if you wish to know more about valid formatting rules." + Environment.NewLine +
        "Do be careful not to include any charactes which are disallowed as part of filenames on your current Operating System."
        , TextAlignment = TextAlignment.Left, Font = Eto.Drawing.StandardFonts.Mono()
      };

      TextBox formatField = new TextBox()
      {
        Text = BackupTimestampWithFallback, ToolTip = "ENTER to accept, ESCAPE to revert to the old formatting.",
        Font = Eto.Drawing.StandardFonts.Mono(), TextAlignment = TextAlignment.Center
      };

      Label previewLabel = new Label { ToolTip = "Current formatting in action.", Font = Eto.Drawing.StandardFonts.Mono(), TextAlignment = TextAlignment.Center };

      StackLayout layout = new StackLayout { Padding = 10, Spacing = 10, Orientation = Orientation.Vertical };
      layout.Items.Add(new StackLayoutItem(messageLabel, HorizontalAlignment.Stretch));
      layout.Items.Add(new StackLayoutItem(formatField, HorizontalAlignment.Stretch));
      layout.Items.Add(new StackLayoutItem(previewLabel, HorizontalAlignment.Stretch));
      layout.Items.Add(new StackLayoutItem(canonicalLabel, HorizontalAlignment.Stretch, true));

      Dialog form = new Dialog { Content = layout, Title = "Backup Timestamp Formatting", ShowInTaskbar = false, Minimizable = false, Maximizable = false };

      // Rejects characters that are not allowed in file names, then formats the current time. Any
      // failure, including a FormatException from DateTime.ToString, shows its message in red and
      // reports invalid.
      bool Refresh(out bool valid)
      {
        string format = formatField.Text;

        try
        {
          // The verbatim literal is two backslashes, so a single backslash, the format escape
          // character, still passes.
          if (format.Contains(@"\\")) throw new MessageException("Invalid File Path", "Slashes are incompatible with file paths.");
          if (format.Contains(@"/")) throw new MessageException("Invalid File Path", "Slashes are incompatible with file paths.");
          if (format.Contains(@"|")) throw new MessageException("Invalid File Path", "Bars are incompatible with file paths.");
          if (format.Contains(@":")) throw new MessageException("Invalid File Path", "Colons are incompatible with file paths.");
          if (format.Contains(@"*")) throw new MessageException("Invalid File Path", "Asterisks are incompatible with file paths.");
          if (format.Contains(@"?")) throw new MessageException("Invalid File Path", "Question marks are incompatible with file paths.");
          if (format.Contains(@"%")) throw new MessageException("Invalid File Path", "Percent symbols are incompatible with file paths.");

          string output = DateTime.UtcNow.ToString(format);

          previewLabel.Text = output;
          previewLabel.TextColor = messageLabel.TextColor;
          previewLabel.BackgroundColor = messageLabel.BackgroundColor;
          previewLabel.Font = Eto.Drawing.StandardFonts.Mono();
          valid = true;
        }
        catch (Exception error)
        {
          previewLabel.Text = error.Message;
          previewLabel.TextColor = Eto.Drawing.OpenColor.Red1;
          previewLabel.BackgroundColor = Eto.Drawing.OpenColor.Red8;
          previewLabel.Font = Eto.Drawing.StandardFonts.Mono(Eto.Drawing.FontSize.Normal, global::Eto.Drawing.FontStyle.Bold);

          valid = false;
        }

        return valid;
      }

      // Timer callbacks run on a thread-pool thread, so the refresh is marshalled to the UI
      // thread. It re-renders every second so the preview shows the clock advancing.
      void TimeTick(object state)
      {
        Application.Instance.Invoke(() => Refresh(out _));
      }

      // Invalid text leaves BackupTimestamp at its last valid value.
      void TextChanged(object sender, EventArgs e)
      {
        bool valid = Refresh(out _);
        if (valid)
          BackupTimestamp = formatField.Text;
      }

      void KeyDown(object sender, KeyEventArgs e)
      {
        switch (e.Key)
        {
          case Keys.Escape:
            BackupTimestamp = oldFormat;
            form.Close();
            break;
          case Keys.Enter:
            form.Close();
            break;
        }
      }

      // First tick after one second, then one every second while the dialog is open.
      Timer clock = new Timer(TimeTick, null, 1000, 1000);
      formatField.TextChanged += TextChanged;
      formatField.KeyDown += KeyDown;
      form.ShowModal();
      // Stopped after ShowModal returns, so no tick touches the closed dialog.
      clock.Change(Timeout.Infinite, Timeout.Infinite);
      clock.Dispose();

      return !string.Equals(BackupTimestampWithFallback, oldFormat);
    }

    /// <summary>
    /// Preselects the current folder when it exists, and logs any error while checking it. Returns
    /// true only when the user confirms; cancelling leaves BackupUserFolder unchanged.
    /// </summary>
    public bool PickNewSaveBackupFolder()
    {
      var picker = new SelectFolderDialog { Title = "Specify a custom folder for file save backups." };
      string oldPath = BackupUserFolder;
      try
      {
        if (!string.IsNullOrWhiteSpace(oldPath) && System.IO.Directory.Exists(oldPath))
          picker.Directory = oldPath;
      }
      catch (Exception error)
      {
        Diagnostics.Logger.Add(error, "Settings.PickNewSaveBackupFolder()");
      }

      if (picker.ShowDialog(UI.Editor.ThisOrRhino) is DialogResult.Ok)
      {
        BackupUserFolder = picker.Directory;
        Diagnostics.Logger.Add(Diagnostics.Level.Info, $"Custom backup folder set to: {picker.Directory}.");
        return true;
      }
      return false;
    }

    /// <summary>
    /// True when a configured folder exists or the user picks a new one.
    /// </summary>
    internal bool EnsureSaveBackupFolder()
    {
      if (string.IsNullOrWhiteSpace(BackupUserFolder))
        return PickNewSaveBackupFolder();
      
      return System.IO.Directory.Exists(BackupUserFolder) || PickNewSaveBackupFolder();
    }

    #region Auto Save

    /// <summary>
    /// Returns the absolute path of the autosave file for this document, or <see langword="null"/> if autosaving
    /// should be skipped (the document is empty or its folder does not exist).
    /// </summary>
    public string AutoSaveFilePath
    {
      // Example: a document saved at C:\work\Bridge.gh autosaves to C:\work\Bridge.ghautosave. An
      // unsaved document uses the unnamed-files folder and the first 12 hex digits of its
      // Identity. Any exception yields null.
      get
      {
        try
        {
          if (_document.IsEmpty)
            return null;

          string localFilePath = Path;
          if (string.IsNullOrWhiteSpace(localFilePath))
          {
            string folder = Folders.UnnamedFilesFolder;
            // Use the first 12 hex chars (48 bits) of the document Guid to keep the filename short.
            string tag = _document.Identity.ToString("N").Substring(0, 12);
            return System.IO.Path.Combine(folder, tag + ".ghautosave");
          }

          if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(localFilePath)))
            return null;

          return System.IO.Path.ChangeExtension(localFilePath, ".ghautosave");
        }
        catch
        {
          return null;
        }
      }
    }

    /// <summary>
    /// Writes an autosave archive for this document.  The file is written via a <c>.tmp</c> intermediate
    /// so a crash mid-write cannot corrupt the previous autosave.
    /// </summary>
    public AutoSaveResult AutoSave(AutoSaveReason reason) => AutoSave(reason, Guid.NewGuid());

    /// <summary>
    /// Catches every exception, so callers only ever see a result value.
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

    /// <summary>
    /// Checks run in order: repeat id, reason filter unless Force is set, usable path, then archive
    /// creation. The id is recorded only after a save is attempted, so a failed forced write can be
    /// retried with the same id.
    /// </summary>
    private AutoSaveResult AutoSaveInternal(AutoSaveReason reason, Guid processId)
    {
      if (_lastAutosaveId == processId)
        return AutoSaveResult.IgnoredBecauseOfId;

      bool forced = reason.HasFlag(AutoSaveReason.Force);
      if (!forced && !Settings.IsAutoSaveReason(reason))
        return AutoSaveResult.IgnoredBecauseOfReason;

      string tmp = AutoSaveFilePath;
      // Also covers empty documents and missing folders, since AutoSaveFilePath returns null for
      // those too.
      if (string.IsNullOrWhiteSpace(tmp))
        return AutoSaveResult.IgnoredBecauseUnsaved;

      Archive archive = new DocumentIO(_document).DocumentToAutoSaveArchive(tmp);
      if (archive is null)
        return AutoSaveResult.Failure;

      if (forced)
      {
        // Dropping queued archives and waiting for the running write keeps an older background
        // write from landing after this one.
        CancelAndWaitForAutoSaveWrites();
        if (!WriteAutoSaveFile(archive, tmp))
          return AutoSaveResult.Failure;
      }
      else
        QueueAutoSave(archive, tmp);

      _lastAutosaveId = processId;
      return AutoSaveResult.SaveAttempted;
    }

    /// <summary>
    /// Replaces any unwritten archive and starts the loop only when none is running.
    /// </summary>
    private void QueueAutoSave(Archive archive, string path)
    {
      lock (_autoSaveLock)
      {
        _autoSavePending = archive;
        _autoSavePath = path;

        if (_autoSaveWriting)
          return;

        _autoSaveWriting = true;
        _autoSaveTask = Task.Run(WritePendingAutoSaves);
      }
    }

    /// <summary>
    /// Drains the pending slot until it is empty. _autoSaveWriting is cleared under the same lock
    /// as the emptiness check, so a concurrent queue call either sees the loop still running, and
    /// is picked up on its next pass, or starts a new loop.
    /// </summary>
    private void WritePendingAutoSaves()
    {
      while (true)
      {
        Archive archive;
        string path;
        lock (_autoSaveLock)
        {
          if (_autoSavePending is null)
          {
            _autoSaveWriting = false;
            return;
          }

          archive = _autoSavePending;
          path = _autoSavePath;
          _autoSavePending = null;
          _autoSavePath = null;
        }

        // Written outside the lock, so queuing never waits on disk I/O; failures are only logged.
        WriteAutoSaveFile(archive, path);
      }
    }

    /// <summary>
    /// Discards the queued archive but cannot stop a write already in progress, so it blocks the
    /// caller until the current loop ends.
    /// </summary>
    internal void CancelAndWaitForAutoSaveWrites()
    {
      Task task;
      lock (_autoSaveLock)
      {
        _autoSavePending = null;
        _autoSavePath = null;
        task = _autoSaveTask;
      }

      task.Wait();
    }

    /// <summary>
    /// Unlike the cancelling variant, this lets any queued archive be written before returning.
    /// </summary>
    internal void WaitForAutoSaveWrites()
    {
      Task task;
      lock (_autoSaveLock)
        task = _autoSaveTask;

      task.Wait();
    }

    /// <summary>
    /// Writes path + ".tmp" first, then replaces the existing autosave, or moves the temp file into
    /// place when there is none yet. On error it logs and tries to delete the temp file.
    /// </summary>
    private static bool WriteAutoSaveFile(Archive archive, string path)
    {
      string tmp = path + ".tmp";
      try
      {
        using (Diagnostics.Logger.MeasureSpan("Write autosave archive."))
        {
          archive.Write(tmp);
          if (File.Exists(path))
            File.Replace(tmp, path, null);
          else
            File.Move(tmp, path);
        }
        return true;
      }
      catch (Exception error)
      {
        Diagnostics.Logger.Add(error, nameof(FileUtility) + "." + nameof(WriteAutoSaveFile) + "()");
        try { File.Delete(tmp); } catch { }
        return false;
      }
    }

    /// <summary>
    /// Deletes the autosave file for this document if one exists.
    /// Call this after a successful explicit save to clear stale recovery data.
    /// </summary>
    public bool DeleteAutoSaveFile()
    {
      // Cancelling first keeps a queued write from recreating the file after it is deleted.
      CancelAndWaitForAutoSaveWrites();

      string tmp = AutoSaveFilePath;
      if (string.IsNullOrWhiteSpace(tmp))
        return false;

      // Returns false when there is no autosave path or no file; exceptions from File.Delete are
      // not caught here.
      if (!File.Exists(tmp))
        return false;

      File.Delete(tmp);
      return true;
    }

    #endregion Auto Save

    /// <summary>
    /// Resets the path, the overwrite warning and the thumbnail; backup settings and autosave state
    /// are left as they are.
    /// </summary>
    internal void Clear()
    {
      Path = null;
      FileOverwriteWarning = null;

      _thumbnail?.Dispose();
      _thumbnail = null;
    }
  }

  public sealed class FleetingCustomData
  {
    /// <summary>
    /// Used only when two instances have equal identity hashes, so such pairs are locked under one
    /// shared lock and two threads cannot lock them in opposite orders.
    /// </summary>
    private static readonly object _lockTieBreaker = new object();
    private Dictionary<string, object> _dictionary;
    private ConcurrentBag<object> _bag;

    /// <summary>
    /// Locks both instances in ascending identity-hash order before merging, so concurrent calls in
    /// opposite directions cannot deadlock. Returns the number of entries taken in.
    /// </summary>
    internal int Siphon(FleetingCustomData other)
    {
      int thisHash = RuntimeHelpers.GetHashCode(this);
      int otherHash = RuntimeHelpers.GetHashCode(other);

      if (thisHash < otherHash)
      {
        lock (this)
        {
          lock (other)
            return SiphonInternal(other);
        }
      }

      if (thisHash > otherHash)
      {
        lock (other)
        {
          lock (this)
            return SiphonInternal(other);
        }
      }

      lock (_lockTieBreaker)
      {
        lock (this)
        {
          lock (other)
            return SiphonInternal(other);
        }
      }
    }

    /// <summary>
    /// Runs with both locks held; the inner lock(this) re-enters the monitor. Existing keys win.
    /// Example: this {a} and other {a, b} adds only b and counts 1. All bag items are counted, and
    /// other keeps its own contents.
    /// </summary>
    private int SiphonInternal(FleetingCustomData other)
    {
      int dictionaryCount = 0;
      int bagCount = 0;

      if (other._dictionary != null)
        dictionaryCount = other._dictionary.Count;

      if (other._bag != null)
        bagCount = other._bag.Count;

      if (dictionaryCount + bagCount == 0)
        return 0;

      int count = 0;
      lock (this)
      {
        if (dictionaryCount > 0)
        {
          // When this store holds no dictionary entries the other dictionary is copied rather than
          // shared, so later Sets on either stay separate.
          if (_dictionary == null || _dictionary.Count == 0)
          {
            _dictionary = new Dictionary<string, object>(other._dictionary, other._dictionary.Comparer);
            count += _dictionary.Count;
          }
          else
          {
            foreach (KeyValuePair<string, object> pair in other._dictionary)
              if (!_dictionary.ContainsKey(pair.Key))
              {
                count++;
                _dictionary.Add(pair.Key, pair.Value);
              }
          }
        }

        if (bagCount > 0)
        {
          // An empty or missing bag takes over the other bag instance.
          if (_bag == null || _bag.Count == 0)
            _bag = other._bag;
          else
          {
            foreach (object item in other._bag)
              _bag.Add(item);
          }

          count += bagCount;
        }
      }

      return count;
    }

    /// <summary>
    /// Counts dictionary entries only, not bag items, and reads without taking the lock.
    /// </summary>
    public int Count => _dictionary is null ? 0 : _dictionary.Count;

    public void Set(string name, object value)
    {
      lock (this)
      {
        if (_dictionary is null)
          _dictionary = new Dictionary<string, object>();

        // Remove then Add overwrites any existing value for the name.
        _dictionary.Remove(name);
        _dictionary.Add(name, value);
      }
    }

    public bool Get<T>(string name, out T value)
    {
      value = default;

      lock (this)
      {
        if (_dictionary is null)
          return false;

        if (!_dictionary.TryGetValue(name, out object trueValue))
          return false;

        // A missing name, a value of another type, or a stored null all return false with value
        // left at default.
        if (trueValue is T trueValueT)
        {
          value = trueValueT;
          return true;
        }
      }

      return false;
    }

    public void Add(object value)
    {
      lock (this)
      {
        if (_bag is null)
          _bag = new ConcurrentBag<object>();

        // Bag order is not kept.
        _bag.Add(value);
      }
    }

    /// <summary>
    /// Returns the live bag rather than a copy; enumerating a ConcurrentBag works on a snapshot of
    /// its contents.
    /// </summary>
    public IEnumerable<object> BagContents
    {
      get
      {
        if (_bag is null)
          return Array.Empty<object>();

        return _bag;
      }
    }
  }
}
