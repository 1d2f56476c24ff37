/*
 * Holds a data tree, keeps itself registered with the globals of whichever document it belongs to,
 * and can optionally write each solution's data to a file. A two-state boundary setting switches
 * it between a regular object and a cluster or loop output mediator. That setting drives the
 * display name, the info text, a modifier icon, and the two-tone name drawn by ShoutAttributes
 * through ResolveBinomial. When streaming is on, ProcessResult runs StreamToFile and waits for it
 * to finish. StreamToFile builds text or 3dm bytes in ComposeFile, then backs up the old file in
 * PerformBackup and writes the new one inside a lock shared by every instance. Solution ids decide
 * which write is allowed to land.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Eto.Drawing;
using Eto.Forms;

using Grasshopper2.Bake;
using Grasshopper2.Data;
using Grasshopper2.Diagnostics;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Toolbar;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;
using Grasshopper2.UI.Skinning;
using static Grasshopper2.UI.Skinning.Shades;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI.InputPanel;

using GrasshopperIO;
using Grasshopper2.Eto.Drawing;

using Rhino.FileIO;
using Rhino.DocObjects;

namespace Grasshopper2.Parameters.Special {

  /// <summary>
  /// Parameter which broadcasts its values to listening objects.
  /// </summary>
  /// <since>9.3</since>
  [IoId("00000000-0f71-4e41-9379-bbc5c94e3bfb")]
  [Author("ObleDor")]
  public sealed class Shout : Parameter {

    /// <summary>
    /// Shout constructor.
    /// </summary>
    /// <since>9.3</since>
    public Shout() : base(_nomen, Access.Tree) {
      // New instances accept the whole tree and may have no data; the user name starts as "Name".
      UserName = "Name";
      Access = Access.Tree;
      Requirement = Requirement.MayBeMissing;

      // Both constructors subscribe, so each later document assignment moves the registration in
      // the globals.
      DocumentChanged += DocumentChangedHandler;
    }

    /// <summary>
    /// Shout reader.
    /// </summary>
    /// <since>9.3</since>
    public Shout(IReader reader) : base(reader) {

      DocumentChanged += DocumentChangedHandler;

      // Store writes this key only for Output, so a missing key means None; a regular Shout reads
      // back as None either way.
      if (reader.HasItem("ClusterBoundary")) {
        _boundary =  (Components.Standard.ClusterBoundary)reader.Integer32("ClusterBoundary");
      }
      else {
        _boundary = Components.Standard.ClusterBoundary.None;
      }
      // Runs after _boundary is known, so a loaded Output Shout gets its mediator info text
      // straight away.
      UpdateNomenBasedOnState();
    }


    /// <summary>
    /// Shout writer.
    /// </summary>
    /// <since>9.3</since>
    public override void Store(IWriter writer) {
      base.Store(writer);

      // Only Output is persisted, which matches the reader's None fallback.
      if (_boundary == Components.Standard.ClusterBoundary.Output) {
        writer.Integer32("ClusterBoundary", (int)_boundary);
      }
    }

    /// <summary>
    /// Create attributes specific to this parameter.
    /// </summary>
    /// <returns>
    /// An instance of a <see cref="Grasshopper2.Doc.IAttributes"/> interface.
    /// </returns>
    /// <since>9.3</since>
    protected override IAttributes CreateAttributes() {
      // These attributes give the object an inlet but no outlet and draw its name in two tones.
      return new ShoutAttributes(this);
    }

    /// <summary>
    /// Moves the registration of this object from the old document globals to the new ones.
    /// </summary>
    /// <since>9.3</since>
    private void DocumentChangedHandler(object sender, ObjectDocumentEventArgs e) {
      // Both sides use null checks because the object can be added to a document for the first
      // time, or removed from one, with only one side set.
      e.OldDocument?.Globals.RemoveShout(this);
      e.NewDocument?.Globals.AddShout(this);
    }

    /// <summary>
    /// 
    /// </summary>
    /// <parameters name="prefix"></parameters>
    /// <parameters name="suffix"></parameters>
    /// <since>9.3</since>
    internal void ResolveBinomial(out string prefix, out string suffix) {
      // Splits the display name into a dimmed prefix and a full-strength suffix. In Output mode
      // inside a cluster whose LoopSolution is true, the parts are "Loop:" and "Out". Outside any
      // cluster the prefix falls back to "Cluster:".
      if (_boundary == Components.Standard.ClusterBoundary.Output) {
        var cluster = SurroundingCluster;

        if (cluster != null && cluster.LoopSolution)
          prefix = "Loop:";
        else
          prefix = "Cluster:";

        suffix = "Out";
      }
      else {
        // In regular mode there is no prefix, so DisplayName ends up equal to the base display
        // name.
        prefix = string.Empty;
        suffix = base.DisplayName;
      }
    }

    /// <summary>
    /// Override to change display name depending on internal state.
    /// </summary>
    /// <since>9.3</since>
    public override string DisplayName {
      get {
        ResolveBinomial(out string prefix, out string suffix);

        // A whitespace suffix becomes empty, so a blank base name shows as nothing.
        if (string.IsNullOrWhiteSpace(suffix))
          suffix = string.Empty;

        if (string.IsNullOrWhiteSpace(prefix))
          return suffix;

        // For example, "Cluster:" plus "Out" returns "Cluster:Out".
        return prefix += suffix;
      }
    }


    /// <summary>
    /// 
    /// </summary>
    /// <since>9.3</since>
    public void UpdateNomenBasedOnState() {
      if (_boundary == Components.Standard.ClusterBoundary.Output) {
        // Only the info text changes with the boundary; the name always stays the shared nomen's
        // name.
        ModifyNameAndInfo(_nomen.Name, "Act as an output mediator between a cluster and its inner document.");
      }
      else {
        ModifyNameAndInfo(_nomen.Name, _nomen.Info);
      }
    }

    /// <summary>
    /// 
    /// </summary>
    /// <since>9.3</since>
    /// <value>The weak type assistant associated with this parameter.</value>
    public override ITypeAssistant TypeAssistantWeak {
      get {
        // No weak type assistant is offered for this parameter.
        return null;
      }
    }

    /// <summary>
    /// 
    /// </summary>
    /// <parameters name="panel"></parameters>
    /// <since>9.3</since>
    public override void AppendToInputPanel(InputPanel panel) {
      // The panel categories appear in this order: name, state, streaming, cluster options,
      // listeners.
      AppendUserNameInput(panel);
      AppendStateInput(panel, true, false);
      AppendStreamingInput(panel);
      AppendBoundaryInput(panel);
      AppendCreateListenerInput(panel);
    }

    /// <summary>
    /// 
    /// </summary>
    /// <parameters name="panel"></parameters>
    /// <since>9.3</since>
    private void AppendBoundaryInput(InputPanel panel) {
      using (panel.BeginCategory("Cluster Options")) {
        var bar = panel.AddBar(false);

        var nomenNone = new Nomen(
          "Regular Shouter",
          "This listener acts like a regular data emitter object.",
          "Boundary",
          "Boundary");
        var nomenOutput = new Nomen(
          "Cluster Output",
          "This listener acts as a cluster or loop output gateway.",
          "Boundary",
          "Boundary");

        var iconNone = AbstractIcon.FromName("ModifierClusterNone");
        var iconOutput = AbstractIcon.FromName("ModifierClusterOutput");

        // Each toggle's callback acts only when it is switched on and the boundary actually
        // differs, so re-clicking the active option adds no undo record and triggers no solution.
        // The undo record is added before _boundary is assigned.
        bar.AddRadioToggle(
          iconNone,
          nomenNone,
          _boundary == Components.Standard.ClusterBoundary.None,
          state => {
            if (state == true && _boundary != Components.Standard.ClusterBoundary.None) {
              AddUndoRecord(
                  new VerbNoun("Detach", "Shout"),
                  new PropertyAction(this, nameof(_boundary), Effects.ExpireSolution));

              _boundary = Components.Standard.ClusterBoundary.None;
              UpdateNomenBasedOnState();
              // Expiring and then starting a regular solution recomputes with the new role.
              // Without a document, the solution start is skipped.
              Expire();

              Document?.Solution.Start(SolutionMode.Regular);
            }
          });

        bar.AddRadioToggle(
          iconOutput,
          nomenOutput,
          _boundary == Components.Standard.ClusterBoundary.Output,
          state => {
            if (state == true && _boundary != Components.Standard.ClusterBoundary.Output) {
              AddUndoRecord(
                  new VerbNoun("Attach", "Shout"),
                  new PropertyAction(this, nameof(_boundary), Effects.ExpireSolution));

              // This mirrors the None toggle; it switches the object into cluster or loop output
              // mode.
              _boundary = Components.Standard.ClusterBoundary.Output;
              UpdateNomenBasedOnState();
              Expire();

              Document?.Solution.Start(SolutionMode.Regular);
            }
          });


      }
    }

    /// <summary>
    /// 
    /// </summary>
    /// <parameters name="panel"></parameters>
    /// <since>9.3</since>
    private void AppendCreateListenerInput(InputPanel panel) {
      IDocumentObject[] listen, other;
      // FindReferences splits the referencing objects into Listener objects and all others.
      // Without a document both arrays are empty, so the tooltips read "No ... objects depend".
      if (Document != null) Document.Globals.FindReferences(this, out listen, out other);
      else {
        listen = new IDocumentObject[0];
        other = new IDocumentObject[0];
      }

      using (panel.BeginCategory("Listeners")) {

        var iconFilterListen = AbstractIcon.FromName("Listen");
        // PluralPhrasing picks one of four phrasings by count. Zero, one and two each have their
        // own sentence; for larger counts the fourth phrasing's {0} slot holds the number.
        var nomenFilterListen = new Nomen(
          "All Listeners",
          Prose.PluralPhrasing(
            listen.Length,
            "No Listener objects depend on this Shouting object.",
            "Show the one Listener object which depends on this Shouting object.",
            "Show both Listener objects which depend on this Shouting object.",
            "Show all {0} Listener objects which depend on this Shouting object."));

        var iconFilterOthers = StandardIcons.ModifierExpression();
        var nomenFilterOthers = new Nomen(
          "All Other References",
          Prose.PluralPhrasing(
            other.Length,
            "No other objects depend on this Shouting object.",
            "Show the one other object which depends on this Shouting object.",
            "Show both other objects which depend on this Shouting object.",
            "Show all {0} other objects which depend on this Shouting object."));

        var iconListenerCreate = AbstractIcon.FromName("CreateListen");
        var nomenListenerCreate = new Nomen(
          "Create Listener",
          "Add a listener with an automatic connection to this Shouting object.");

        var bar = panel.AddBar(false);

        bar.AddPushButton(
          iconFilterListen,
          nomenFilterListen,
          ListListenHandler);

        bar.AddPushButton(
          iconFilterOthers,
          nomenFilterOthers,
          ListOtherHandler);

        bar.AddSpacer(string.Empty, 24, int.MaxValue / 2);
        bar.AddSpacer((string)null, (string)null);

        bar.AddPushButton(
          iconListenerCreate,
          nomenListenerCreate,
          () => {
            // The new Listen object's UserName is set to the text of this Shout's InstanceId.
            var newInstance = new Listen() { UserName = InstanceId.ToString() };

            // The listener is placed only when the editor canvas shows this Shout's document;
            // otherwise the new instance is never added anywhere. It is dropped 100 units to the
            // right of this object's middle-right bound, and then a solution is started.
            if (ReferenceEquals(Grasshopper2.UI.Editor.Instance.Canvas.Document, Document)) {
              Document.Methods.DropObject(newInstance, Attributes.Bounds.MiddleRight.Move(100, 0));

              Document.Solution.Start(SolutionMode.Regular);
            }
          });

        bar.ElementHeight = 24;
      }

      void ListListenHandler() {
      }
      void ListOtherHandler() {
      }

    }

    /// <summary>
    /// 
    /// </summary>
    /// <parameters name="panel"></parameters>
    /// <since>9.3</since>
    private void AppendStreamingInput(InputPanel panel) {
      using (panel.BeginCategory("Streaming")) {

        // Changing StreamData adds an undo record and then queues a delayed expiry of this object,
        // so the next solution streams, or stops streaming.
        var streamToggle = new RadioToggle(
          _iconStreamModifier,
          new Nomen("Stream", "Enable or disable the streaming of this object."),
          StreamData,
          state => {
            AddUndoRecord(
                new VerbNoun("Stream", "Data"),
                new PropertyAction(this, nameof(StreamData), Effects.ExpireSolution));

            StreamData = state;

            Document?.Solution.DelayedExpire(this);
          });

        var streamFile = new PushButton(
          null,
          new Nomen("Path", "Set the streaming file path."),
          () => {
            // The chosen file's extension later decides the output format in ComposeFile. The path
            // changes only when the dialog returns Ok.
            var fd = new SaveFileDialog {
              Title = "Stream Destination"
            };
            fd.Filters.Add(new FileFilter("Text Files", ".txt", ".csv"));
            fd.Filters.Add(new FileFilter("Rhino Model", ".3dm"));
            fd.Filters.Add(new FileFilter("All Files", ".*"));
            if (fd.Show() == DialogResult.Ok) {
              AddUndoRecord(
                  new VerbNoun("Stream", "File"),
                  new PropertyAction(this, nameof(StreamPath), Effects.ExpireSolution));

              StreamPath = fd.FileName;

              Document?.Solution.DelayedExpire(this);
            }
          });

        var streamBackup = new RadioToggle(
          null,
          new Nomen("Backup", "Enable or disable the backing up of existing files."),
          StreamBackup,
          state => {
            // Backup uses ExpireLayout and starts no expiry. The setting is only read by
            // PerformBackup at the next write.
            AddUndoRecord(
                new VerbNoun("Backup", "Stream"),
                new PropertyAction(this, nameof(StreamBackup), Effects.ExpireLayout));

            StreamBackup = state;
          });

        streamToggle.SetSizeLimits(24, 24);
        streamToggle.OnColour = OpenColor.Pink8;

        // Once a path is set, the Path button is tinted even while off, so it shows that a
        // destination exists.
        if (!string.IsNullOrWhiteSpace(StreamPath))
          streamFile.OffColour = OpenColor.Pink6;
        streamFile.OnColour = OpenColor.Pink8;
        streamBackup.OnColour = OpenColor.Yellow8;

        panel.AddBar(
          false,
          streamToggle,
          streamFile,
          Spacer.Default(),
          streamBackup);

      }
    }


    /// <summary>
    /// Override this method to append modifier icons associated with the specific implementation.
    /// </summary>
    /// <parameters name="icons"></parameters>
    /// <returns></returns>
    /// <since>9.3</since>
    protected override ModifierIcons AppendModifierIcons(ModifierIcons icons) {
      // The stream icon appears only when streaming is on and the path is non-blank; its tooltip
      // shows just the file name, not the folder.
      if (_boundary == Components.Standard.ClusterBoundary.Output)
        icons = icons.Append(
          AbstractIcon.FromName("ModifierClusterOutput"),
          "Cluster Output",
          "This Shout object currently acts as a cluster output mediator.");

      if (StreamData && !string.IsNullOrWhiteSpace(StreamPath))
        icons = icons.Append(
          _iconStreamModifier,
          "Stream Data",
          $"All data in this object is streamed to: {System.IO.Path.GetFileName(StreamPath)}");

      return icons;
    }

    /// <summary>
    /// 
    /// </summary>
    /// <value>The cluster that is surrounding this object.</value>
    /// <since>9.3</since>
    private Components.Standard.Cluster SurroundingCluster {
      get {
        // The document's parent is either the cluster itself or an inner-document parent that
        // holds a reference to it. Any other parent yields null.
        var parent = Document?.Parent;

        if (parent is Components.Standard.Cluster cluster)
          return cluster;
        if (parent is Components.Standard.Cluster.ClusterInnerDocumentParent icdp)
          return icdp._cluster;

        return null;
      }
    }

    /// <summary>
    /// 
    /// </summary>
    /// <since>9.3</since>
    /// <value>True if this Shout represents the output of a cluster, False otherwise.</value>
    public bool ClusterOutput {
      get { return _boundary == Components.Standard.ClusterBoundary.Output; }
      set {
        // This setter does nothing when the value is unchanged. Unlike the panel toggles, it adds
        // no undo record and does not expire the object.
        if ((_boundary == Components.Standard.ClusterBoundary.Output) == value)
          return;

        _boundary = value ? Components.Standard.ClusterBoundary.Output : Components.Standard.ClusterBoundary.None;
        UpdateNomenBasedOnState();
      }
    }

    /// <summary>
    /// 
    /// </summary>
    /// <parameters name="solution"></parameters>
    /// <parameters name="intermediateResult"></parameters>
    /// <returns></returns>
    /// <since>9.3</since>
    protected override SolutionData ProcessResult(Solution solution, SolutionData intermediateResult) {
      // The intermediate result is returned unchanged; streaming only adds messages to it.
      if (StreamData) {
        var messages = new List<Message>();

        // The stream task is waited on, so all messages it adds are copied onto the result below.
        System.Threading.Tasks.Task.Run(() => StreamToFile(intermediateResult.Tree(), intermediateResult.Id, messages)).Wait();

        foreach (var message in messages)
          intermediateResult.AddMessage(message);
      }

      return intermediateResult;
    }

    /// <summary>
    /// 
    /// </summary>
    /// <since>9.3</since>
    public bool StreamData {
      get {
        // All three streaming settings live in CustomValues. The defaults are no streaming, a null
        // path, and backups on.
        return CustomValues.Get(nameof(StreamData), false);
      }
      set {
        CustomValues.Set(nameof(StreamData), value);
      }
    }

    /// <summary>
    /// 
    /// </summary>
    /// <since>9.3</since>
    public string StreamPath {
      get {
        return CustomValues.Get(nameof(StreamPath), (string)null);
      }
      set {
        CustomValues.Set(nameof(StreamPath), value);
      }
    }

    /// <summary>
    /// 
    /// </summary>
    /// <since>9.3</since>
    public bool StreamBackup {
      get {
        return CustomValues.Get(nameof(StreamBackup), true);
      }
      set {
        CustomValues.Set(nameof(StreamBackup), value);
      }
    }

    /// <summary>
    /// 
    /// </summary>
    /// <parameters name="tree"></parameters>
    /// <parameters name="id"></parameters>
    /// <parameters name="messages"></parameters>
    /// <since>9.3</since>
    private void StreamToFile(ITree tree, SolutionId id, List<Message> messages) {
      // StreamData is rechecked here in case it was turned off after ProcessResult checked it. A
      // run for a solution older than the last written one is dropped.
      if (!StreamData) return;

      if (_lastStreamId > id) {
        return;
      }

      try {
        var path = StreamPath;

        // A blank path gives a warning. A path whose folder is missing, including one with no
        // folder part, gives an error.
        if (string.IsNullOrWhiteSpace(path)) {
          messages.Add(Message.Warning("Unset File", "Streaming requires that a destination file path is set."));
          return;
        }

        if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(path))) {
          messages.Add(Message.Error("Missing Folder", "The folder for the streaming file is missing."));
          return;
        }

        // Content is composed outside the lock so that slow composition does not block other
        // writers. ComposeText returns an empty string rather than null, so an empty tree still
        // writes an empty text file.
        ComposeFile(tree, path, messages, out string textFile, out byte[] bytesFile);

        if (textFile != null || bytesFile != null) {
          lock (_streamLock) {
            // The id check is repeated under the lock because a newer solution may have written
            // while this one was composing. Without it, older data could overwrite newer data.
            if (_lastStreamId > id) {
              return;
            }

            // If the backup fails, the old file is left as it is and _lastStreamId keeps its
            // previous value.
            if (PerformBackup(path, messages) == false) {
              messages.Add(Message.Error("Failed Backup", "The required file backup steps failed. The old file was not overwritten."));
            }
            else {
              if (textFile != null)
                System.IO.File.WriteAllText(path, textFile);
              else
                System.IO.File.WriteAllBytes(path, bytesFile);

              // The write time is recorded so that PerformBackup can recognise a file this object
              // wrote itself and skip backing it up again.
              _lastStreamId = id;
              _lastStreamDate = new System.IO.FileInfo(path).LastWriteTimeUtc;
            }
          }
        }
        else
          messages.Add(Message.Warning("Empty File", "No data could be collected to stream to the file."));
      }
      catch (Exception inner) {
        // Any exception becomes a "Failed Stream" error on the result and is also logged.
        messages?.Add(Message.Error("Failed Stream", $"File streaming failed: {inner.Message}"));
        Logger.Add(inner, "Shout.StreamToFile()");
      }
    }

    /// <summary>
    /// 
    /// </summary>
    /// <parameters name="path"></parameters>
    /// <parameters name="messages"></parameters>
    /// <returns></returns>
    /// <since>9.3</since>
    private bool PerformBackup(string path, List<Message> messages) {
      // This method is expected to run within a lock.

      if (StreamBackup == false)
        return true;

      // Returns true when there is nothing to back up: backups are off, the file is absent, or its
      // write time matches this object's last write. It returns false when the folder is missing,
      // the backup folder cannot be made, or no free name is found.
      var fileInfo = new System.IO.FileInfo(path);
      var dirInfo = fileInfo.Directory;

      if (!dirInfo.Exists) {
        messages?.Add(Message.Error("Missing Folder", "The target folder for the streamed file does not exist."));
        return false;
      }

      if (!fileInfo.Exists)
        return true;

      var lastWrite = fileInfo.LastWriteTimeUtc;

      if (lastWrite == _lastStreamDate) {
        // Silently skip backup since we've already written this file.
        return true;
      }

      // Backups go into a "GH2 Data Backup" subfolder beside the target file.
      var backupInfo = dirInfo.CreateSubdirectory("GH2 Data Backup");

      if (!backupInfo.Exists) {
        messages?.Add(Message.Error("Missing Backup", "The backup folder could not be created, streaming is disabled."));
        return false;
      }

      var name = System.IO.Path.GetFileNameWithoutExtension(path);
      var ext = System.IO.Path.GetExtension(path);
      var sep = System.IO.Path.DirectorySeparatorChar;
      // The document's backup timestamp string is used as a DateTime format, so backup names carry
      // the current time.
      var time = Document.File.BackupTimestampWithFallback;

      // First we try the presumably unique backup path.

      var backPath = $"{backupInfo.FullName}{sep}{name}{DateTime.Now.ToString(time)}{ext}";

      for (int i = 1; i <= 100; ++i) {
        if (!System.IO.File.Exists(backPath)) {
          // The original file is moved rather than copied, which frees the path for the new write.
          System.IO.File.Move(path, backPath);
          return true;
        }

        backPath = $"{backupInfo.FullName}{sep}{name}{DateTime.Now.ToString(time)}({i}){ext}";
      }

      return false; // 100+ consecutive rename failures...?
    }

    /// <summary>
    /// 
    /// </summary>
    /// <parameters name="tree"></parameters>
    /// <parameters name="filePath"></parameters>
    /// <returns></returns>
    /// <since>9.3</since>
    private void ComposeFile(ITree tree, string filePath, List<Message> messages, out string text, out byte[] bytes) {

      text = null;
      bytes = null;

      // The extension is lowercased, so ".TXT" and ".txt" behave the same. Every listed text
      // extension gets the same line-per-value text, with no format-specific markup.
      var format = System.IO.Path.GetExtension(filePath).ToLowerInvariant();

      switch (format) {
        case ".md":
        case ".txt":
        case ".csv":
        case ".xml":
        case ".rtf":
        case ".svg":
        case ".text":
        case ".json":
          text = ComposeText(tree, messages);
          break;

        case ".3dm":
          bytes = Compose3dm(tree, messages);
          break;

        // Unknown extensions still get text. For example, ".dat" with data writes text and no
        // message; the error appears only when the text is empty.
        default:
          text = ComposeText(tree, messages);
          if (string.IsNullOrEmpty(text))
            messages?.Add(Message.Error("Invalid Format", $"It is not known how to write '{format}' files."));
          break;
      }
    }

    /// <summary>
    /// 
    /// </summary>
    /// <parameters name="tree"></parameters>
    /// <returns></returns>
    /// <since>9.3</since>
    private static string ComposeText(ITree tree, List<Message> messages) {
      // The buffer is pre-sized at 50 characters per leaf. Each pear goes on its own line, and a
      // null pear adds an empty line after any earlier content.
      var sb = new StringBuilder(tree.LeafCount * 50);

      foreach (IPear leaf in tree.AllPears) {
        if (sb.Length > 0)
          sb.AppendLine();

        if (leaf != null) {
          // Strings are written as they are. Other types go through their type assistant's Format,
          // or through ToString if no assistant is found, and each such value adds a warning.
          if (leaf.Type == typeof(string))
            sb.Append((string)leaf.Item);
          else {
            var assist = TypeAssistantServer.FindByType(leaf.Type);

            if (assist == null) {
              sb.Append(leaf.Item.ToString());
              messages?.Add(Message.Warning("Unknown Value", "A value of an unknown type was encountered. Its textual representation may be incomplete."));
            }
            else {
              sb.Append(assist.Format(leaf.Item));
              messages?.Add(Message.Warning("Non-Text Value", "A non-textual value was encountered. Its textual representation may be incomplete."));
            }
          }
        }

      }

      return sb.ToString();
    }

    /// <summary>
    /// 
    /// </summary>
    /// <parameters name="tree"></parameters>
    /// <returns></returns>
    /// <since>9.3</since>
    private byte[] Compose3dm(ITree tree, List<Message> messages) {
      // A fresh in-memory model is filled with layers and baked objects, tagged with this object's
      // DisplayName and InstanceId. If nothing bakes, null is returned, and StreamToFile then also
      // reports "Empty File".
      var file = new Rhino.FileIO.File3dm();

      var userPattern = new UserPattern();
      var metaPattern = new MetaPattern(true, true);

      BakeContext.EnsureLayers(tree, file, null, userPattern, metaPattern);

      var context = new BakeContext(DisplayName, InstanceId, file, null, userPattern, metaPattern);
      context.BakeTree(tree, BakeUpdateMode.Add);

      if (file.Objects.Count == 0) {
        messages?.Add(Message.Error("No Shapes", "No bake-able values could be found in the data."));
        return null;
      }

      return file.ToByteArray();
    }


    /// <summary>
    /// 
    /// </summary>
    /// <since>9.3</since>
    private Components.Standard.ClusterBoundary _boundary;
    /// <summary>
    /// Solution id and write time of the last successful write. The id starts at None and the time
    /// at MinValue, so the first backup is never skipped by the time check.
    /// </summary>
    private SolutionId _lastStreamId = SolutionId.None;
    private DateTime _lastStreamDate = DateTime.MinValue;

    /// <summary>
    /// This nomen is shared by all instances; UpdateNomenBasedOnState reuses its name and either
    /// its info text or the mediator text.
    /// </summary>
    private static readonly Nomen _nomen = new Nomen(
      "Shout",
      "An object which broadcasts its values to all parameters and expressions willing to listen.",
      "Params",
      "Util",
      1,
      Rank.Important);

    private static readonly IIcon _iconStreamModifier = AbstractIcon.FromName("ModifierStreamData");

    /// <summary>
    /// The lock is static, so writes from every Shout instance are serialised, not just writes from
    /// one object.
    /// </summary>
    private static readonly object _streamLock = new object();
  }




  /// <summary>
  /// 
  /// </summary>
  /// <since>9.3</since>
  public sealed class ShoutAttributes : FloatingParameterAttributes {

    /// <summary>
    /// 
    /// </summary>
    /// <parameters name="owner"></parameters>
    /// <since>9.3</since>
    public ShoutAttributes(Shout owner) : base(owner) {
    }

    /// <summary>
    /// 
    /// </summary>
    /// <since>9.3</since>
    public override bool HasInlet {
      // Data can be wired in, but there is no outlet to wire out of.
      get { return true; }
    }

    /// <summary>
    /// 
    /// </summary>
    /// <since>9.3</since>
    public override bool HasOutlet {
      get { return false; }
    }

    /// <summary>
    /// 
    /// </summary>
    /// <parameters name="context"></parameters>
    /// <parameters name="skin"></parameters>
    /// <since>9.3</since>
    public override void Draw(Context context, Skin skin) {
      var displayName = (Owner as IDocumentObject).DisplayName;
      // A changed display name, for example after toggling the boundary or moving into a looping
      // cluster, changes the text width, so the layout is rebuilt before drawing.
      if (!string.Equals(displayName, _lastDisplayName)) {
        InvalidateLayout();
        Layout(skin.Shape);
        _lastDisplayName = displayName;
      }

      // Leave this after Layout(), since it resets DrawDisplayNameOverride.
      if (DrawDisplayNameOverride == null)
        DrawDisplayNameOverride = DrawCustomName;

      base.Draw(context, skin);
    }

    /// <summary>
    /// 
    /// </summary>
    /// <parameters name="context"></parameters>
    /// <parameters name="skin"></parameters>
    /// <parameters name="shade"></parameters>
    /// <parameters name="box"></parameters>
    /// <parameters name="obj"></parameters>
    /// <since>1.0</since>
    private void DrawCustomName(Context context, Skin skin, Shade shade, RectangleF box, IDocumentObject obj) {
      // The prefix is drawn at half alpha and the suffix at full strength, shifted right by the
      // measured prefix width. An empty prefix shifts it by nothing.
      if (obj is Shout p) {
        p.ResolveBinomial(out string prefix, out string suffix);

        var font = skin.Shape.FontWord;
        var loc = box.MiddleLeft;

        context.Graphics.DrawAnchoredText(font, shade.Text.WithA(0.5f), prefix, TextAnchor.CentreLeft, loc);
        loc.X += font.MeasureString(prefix).Width;
        context.Graphics.DrawAnchoredText(font, shade.Text, suffix, TextAnchor.CentreLeft, loc);

      }
    }


    /// <summary>
    /// This starts as null, so the first Draw with a non-null name always runs a layout.
    /// </summary>
    private string _lastDisplayName;
  }

}
