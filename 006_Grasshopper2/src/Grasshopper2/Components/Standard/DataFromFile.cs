/*
 * Loads a Grasshopper data file and exposes each named block of data in it as its own tree output.
 * Three file slots (A, B, C) each hold a path. The active slot decides which path Process reads.
 * The UI toggles, the slot buttons and the warning action all end in RespondToFileChange, which
 * refreshes the file watcher and expires the component. Process records the block names in
 * _outputNames, and VariableParameterMaintenance reshapes the outputs to match them. When the
 * count changes, the solution is restarted so the trees are assigned on a second pass.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Eto.Forms;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Interop;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Toolbar;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;
using GrasshopperIO;
using Path = System.IO.Path;

namespace Grasshopper2.Components.Standard
{
  [IoId("00000000-304f-4153-94ac-221a9195c40e")]
  [Author("ObleDor")]
  public sealed class DataFromFile : Component
  {
    public DataFromFile() : base(new Nomen("Data From File", "Load the contents of a Grasshopper data file.", "Params", "Util", 5, Rank.Normal)) { }
    public DataFromFile(GrasshopperIO.IReader reader) : base(reader)
    {
      // Values stored under the Source keys are moved to the Slot keys, which are the only keys
      // the slot properties read.
      CustomValues.Rename("SourceA", "SlotA");
      CustomValues.Rename("SourceB", "SlotB");
      CustomValues.Rename("SourceC", "SlotC");
      // The watcher is started here because a loaded component gets no file-change event until one
      // exists.
      UpdateWatcher();
    }

    protected override void AddInputs(InputAdder inputs)
    { }

    protected override void AddOutputs(OutputAdder outputs)
    { }

    protected override IAttributes CreateAttributes() => base.CreateAttributes();

    #region Properties
    public bool AutoUpdate
    {
      // When nothing is stored, auto-update defaults to on, so a new component starts watching as
      // soon as a file is set.
      get => CustomValues.Get("AutoUpdate", true);
      set
      {
        CustomValues.Set("AutoUpdate", value);
        // Switching this setting creates or disposes the watcher at once.
        UpdateWatcher();
      }
    }

    public FileSlot ActiveSlot
    {
      // The slot is stored as an int, and the default of 0 is cast to FileSlot. Changing it does
      // not reload anything; callers follow it with RespondToFileChange.
      get => (FileSlot) CustomValues.Get("ActiveSlot", 0);
      set
      {
        // Setting the same slot again writes nothing, so no custom value change is raised.
        if (value == ActiveSlot) return;
        CustomValues.Set("ActiveSlot", (int) value);
      }
    }

    public string GetFile(FileSlot slot)
    {
      switch (slot)
      {
        case FileSlot.A: return SlotA;
        case FileSlot.B: return SlotB;
        case FileSlot.C: return SlotC;
      }
      // Any value outside A, B and C gives null, which every caller treats as an unset file.
      return null;
    }

    public void SetFile(FileSlot slot, string file)
    {
      switch (slot)
      {
        case FileSlot.A: SlotA = file; break;
        case FileSlot.B: SlotB = file; break;
        case FileSlot.C: SlotC = file; break;
      }
    }

    private string SlotA
    {
      get => CustomValues.Get("SlotA", (string) null);
      set => CustomValues.Set("SlotA", value);
    }

    private string SlotB
    {
      get => CustomValues.Get("SlotB", (string) null);
      set => CustomValues.Set("SlotB", value);
    }

    private string SlotC
    {
      get => CustomValues.Get("SlotC", (string) null);
      set => CustomValues.Set("SlotC", value);
    }

    /// <summary>
    /// Show file assignment dialog.
    /// </summary>
    /// <param name="activate">When true, activate the slot once a new file has been assigned to it.</param>
    /// <returns>True if a new assignment was selected, false if no assignment has changed.</returns>
    private bool AssignSlot(FileSlot slot, bool activate)
    {
      OpenFileDialog dialog = new OpenFileDialog { MultiSelect = false, FileName = GetFile(slot), Title = $"Select file for the {slot} slot." };
      dialog.Filters.Add(new FileFilter("Grasshopper Data File", new[] { ".ghdata" }));
      if (dialog.ShowDialog(Editor.ThisOrRhino) == DialogResult.Ok)
      {
        // The undo record is added before SetFile runs, then an unchanged path returns false
        // without changing anything.
        AddUndoRecord(new VerbNoun("Select", "Slot " + slot), new CustomValueAction(this, "Slot" + slot, Effects.ExpireSolution));
        if (string.Equals(dialog.FileName, GetFile(slot), StringComparison.Ordinal)) return false;
        SetFile(slot, dialog.FileName);

        // Activate the newly assigned slot
        if (activate && ActiveSlot != slot)
        {
          AddUndoRecord(new VerbNoun("Use", "Slot " + slot), new CustomValueAction(this, "ActiveSlot", Effects.ExpireSolution));
          ActiveSlot = slot;
        }
        // If the slot is not active (activate false and another slot in use), the new path is only
        // stored and nothing reloads.
        if (ActiveSlot == slot) RespondToFileChange();
        return true;
      }
      return false;
    }
    #endregion

    #region Input Panel and UI
    public override void AppendToInputPanel(InputPanel panel)
    {
      base.AppendToInputPanel(panel);
      AppendSlotsToInputPanel(panel);
    }

    private void AppendSlotsToInputPanel(InputPanel panel)
    {
      using (panel.BeginCategory("File Slots"))
      {
        // Each toggle starts on only for the current ActiveSlot, so exactly one of the three shows
        // as selected.
        RadioToggle toggleA = CreateFileSlotToggle(FileSlot.A, ActiveSlot == FileSlot.A, HandleActivate);
        RadioToggle toggleB = CreateFileSlotToggle(FileSlot.B, ActiveSlot == FileSlot.B, HandleActivate);
        RadioToggle toggleC = CreateFileSlotToggle(FileSlot.C, ActiveSlot == FileSlot.C, HandleActivate);
        // Every button passes activate as true, so assigning a file also switches to that slot.
        PushButton buttonA = CreateFileSlotButton(FileSlot.A, slot => AssignSlot(slot, true));
        PushButton buttonB = CreateFileSlotButton(FileSlot.B, slot => AssignSlot(slot, true));
        PushButton buttonC = CreateFileSlotButton(FileSlot.C, slot => AssignSlot(slot, true));

        Bar bar0 = panel.AddBar(false, toggleA, toggleB, toggleC);
        Bar bar1 = panel.AddBar(false, buttonA, buttonB, buttonC);
        bar0.ElementHeight = bar1.ElementHeight = 24;

        // The toggle bar shows the default Common details for the slot's file.
        bar0.TooltipDetails += (_, e) =>
        {
          if (ReferenceEquals(e.Item, buttonA) || ReferenceEquals(e.Item, toggleA))
            e.Strings = FileTooltipStrings(GetFile(FileSlot.A));
          else if (ReferenceEquals(e.Item, buttonB) || ReferenceEquals(e.Item, toggleB))
            e.Strings = FileTooltipStrings(GetFile(FileSlot.B));
          else if (ReferenceEquals(e.Item, buttonC) || ReferenceEquals(e.Item, toggleC))
            e.Strings = FileTooltipStrings(GetFile(FileSlot.C));
        };
        // The button bar shows only the path and whether the file is set or missing, without the
        // size or date lines.
        bar1.TooltipDetails += (_, e) =>
        {
          if (ReferenceEquals(e.Item, buttonA) || ReferenceEquals(e.Item, toggleA))
            e.Strings = FileTooltipStrings(GetFile(FileSlot.A), FileDetails.Unset | FileDetails.Missing | FileDetails.Name | FileDetails.Folder);
          else if (ReferenceEquals(e.Item, buttonB) || ReferenceEquals(e.Item, toggleB))
            e.Strings = FileTooltipStrings(GetFile(FileSlot.B), FileDetails.Unset | FileDetails.Missing | FileDetails.Name | FileDetails.Folder);
          else if (ReferenceEquals(e.Item, buttonC) || ReferenceEquals(e.Item, toggleC))
            e.Strings = FileTooltipStrings(GetFile(FileSlot.C), FileDetails.Unset | FileDetails.Missing | FileDetails.Name | FileDetails.Folder);
        };
      }

      void HandleActivate(FileSlot slot)
      {
        // Picking the slot that is already active does nothing, so no undo record is added and no
        // reload happens.
        if (ActiveSlot != slot)
        {
          AddUndoRecord(new VerbNoun("Use", "Slot " + slot), new CustomValueAction(this, "ActiveSlot", Effects.ExpireSolution));
          ActiveSlot = slot;
          RespondToFileChange();
        }
      }

      // After the bars are built, the File Slots category is placed below the State category.
      panel.MoveCategoryBelow("File Slots", "State");
    }

    public static RadioToggle CreateFileSlotToggle(FileSlot slot, bool on, Action<FileSlot> activateCallback)
    {
      IIcon icon = AbstractIcon.FromName("Data" + slot);
      Nomen nomen = new Nomen("Use " + slot, "Use the file in the '" + slot + "' slot.", "Slot", "Slot");
      global::Eto.Drawing.Color highlight = OpenColor.Gray8;
      switch (slot)
      {
        case FileSlot.A: highlight = OpenColor.Violet7; break;
        case FileSlot.B: highlight = OpenColor.Blue7; break;
        case FileSlot.C: highlight = OpenColor.Cyan7; break;
      }
      return new RadioToggle(icon, nomen, on, s =>
      {
        // The callback runs only when the toggle turns on. Turning a toggle off never changes the
        // active slot.
        if (s) activateCallback(slot);
      }) { OnColour = highlight };
    }

    public static PushButton CreateFileSlotButton(FileSlot slot, Action<FileSlot> selectCallback)
    {
      IIcon icon = AbstractIcon.FromName("File" + slot);
      Nomen nomen = new Nomen("Set " + slot, "Select the file path for the '" + slot + "' slot.");
      global::Eto.Drawing.Color highlight = OpenColor.Gray8;
      switch (slot)
      {
        case FileSlot.A: highlight = OpenColor.Violet7; break;
        case FileSlot.B: highlight = OpenColor.Blue7; break;
        case FileSlot.C: highlight = OpenColor.Cyan7; break;
      }
      return new PushButton(icon, nomen, () => selectCallback(slot)) { OnColour = highlight };
    }

    /// <summary>
    /// Each FileDetails flag adds its own lines, in a fixed order. For example, a path of
    /// /data/run.ghdata with Name and Folder set gives "run.ghdata" and then "in /data".
    /// </summary>
    public static LazyStrings[] FileTooltipStrings(string file, FileDetails details = FileDetails.Common)
    {
      var strings = new List<LazyStrings>();

      // Check file
      if (string.IsNullOrWhiteSpace(file))
      {
        // A null or blank path returns an empty array unless the Unset flag asks for the "no file
        // set" line.
        if (details.HasFlag(FileDetails.Unset)) strings.Add(new LazyStrings("no file set"));
      }
      else
      {
        if (details.HasFlag(FileDetails.Name)) strings.Add(new LazyStrings(Path.GetFileName(file)));
        if (details.HasFlag(FileDetails.Folder)) strings.Add(new LazyStrings("in " + Path.GetDirectoryName(file)));

        // Check file
        FileInfo info = new FileInfo(file);
        // Size and date lines are added only when the file exists. A missing file can add at most
        // the "Exists: No" line.
        if (!info.Exists)
        {
          if (details.HasFlag(FileDetails.Missing)) strings.Add(new LazyStrings("Exists:", "No"));
        }
        else
        {
          if (details.HasFlag(FileDetails.Size)) strings.Add(new LazyStrings("Size:", Prose.ByteSize.FromBytes(info.Length).ToString()));
          if (details.HasFlag(FileDetails.Created))
          {
            strings.Add(new LazyStrings("Created Date:", info.CreationTime.ToLongDateString()));
            strings.Add(new LazyStrings("Created Time:", info.CreationTime.ToLongTimeString()));
          }
          if (details.HasFlag(FileDetails.CreatedUtc))
          {
            strings.Add(new LazyStrings("Created Date:", info.CreationTimeUtc.ToLongDateString()));
            strings.Add(new LazyStrings("Created Time:", info.CreationTimeUtc.ToLongTimeString()));
          }
          if (details.HasFlag(FileDetails.Modified))
          {
            strings.Add(new LazyStrings("Modified Date:", info.LastWriteTime.ToLongDateString()));
            strings.Add(new LazyStrings("Modified Time:", info.LastWriteTime.ToLongTimeString()));
          }
          if (details.HasFlag(FileDetails.ModifiedUtc))
          {
            strings.Add(new LazyStrings("Modified Date:", info.LastWriteTimeUtc.ToLongDateString()));
            strings.Add(new LazyStrings("Modified Time:", info.LastWriteTimeUtc.ToLongTimeString()));
          }
        }
      }
      
      return strings.ToArray();
    }
    #endregion

    #region Parameter Management
    public override bool CanCreateParameter(Side side, int index) => false;
    public override bool CanRemoveParameter(Side side, int index) => false;
    public override void DoCreateParameter(Side side, int index, ActionList undo) { }
    public override void DoRemoveParameter(Side side, int index, ActionList undo) { }

    public override void VariableParameterMaintenance()
    {
      string[] names = _outputNames;
      ActionList undo = new ActionList();
      // _outputNames stays null until Process has run once. Until then, only the ordinal names
      // below are applied.
      if (names is not null)
      {
        while (Parameters.OutputCount < names.Length) Parameters.AddOutput(new GenericParameter(new Nomen(string.Empty, string.Empty), Access.Tree), undo);
        while (Parameters.OutputCount > names.Length) Parameters.RemoveOutput(Parameters.OutputCount - 1, undo);
        for (int i = 0; i < Parameters.OutputCount; i++)
        {
          // Outputs are added or removed only at the end of the list, so outputs at existing
          // indices and their wires stay in place. Only names that differ are written.
          if (Parameters.Output(i).FallbackName == names[i]) continue;
          Parameters.Output(i).FallbackName = names[i];
        }
        Attributes.InvalidateLayout();
      }

      // Every output is named by its position. For example, index 2 becomes "Third Output",
      // whatever the block is called.
      for (int i = 0; i < Parameters.OutputCount; i++)
      {
        IParameter param = Parameters.Output(i);
        string ordinal = (i + 1).ToEnglishOrdinal();
        param.ModifyNameAndInfo(ordinal + " Output", "The contents of the " + ordinal + " block of data in the file.");
      }

      Attributes.InvalidateLayout();
      // An undo step is recorded only when outputs were actually added or removed.
      if (undo.Count > 0) Document?.Undo.Do(new VerbNoun("Update", "File Outputs"), undo);
    }
    #endregion

    #region Component Operation
    private IDisposable _lastWatcher;
    private string _lastWatcherPath;

    private void UpdateWatcher()
    {
      string currentFile = GetFile(ActiveSlot);
      // A watcher on an old path is disposed when the active file changes. A watcher on the same
      // path is kept.
      if (_lastWatcher is not null && !string.Equals(currentFile, _lastWatcherPath))
      {
        _lastWatcher.Dispose();
        _lastWatcher = null;
      }
      if (string.IsNullOrWhiteSpace(currentFile))
        return;
      // With AutoUpdate off, any remaining watcher is disposed so file edits no longer reload.
      if (!AutoUpdate)
      {
        // With no file set, the method returns before this point and leaves no watcher.
        _lastWatcher?.Dispose();
        _lastWatcher = null;
        return;
      }
      if (_lastWatcher is null)
      {
        // Every watched event type reloads the same way, through RespondToFileChange.
        _lastWatcher = Folders.WatchFile(currentFile,
          _ => RespondToFileChange(),
          _ => RespondToFileChange(),
          _ => RespondToFileChange(),
          _ => RespondToFileChange()
        );
        _lastWatcherPath = currentFile;
      }
    }

    private string[] _outputNames;

    protected override void Process(IDataAccess access)
    {
      string path = GetFile(ActiveSlot);

      // Check if we actually have a path
      if (string.IsNullOrWhiteSpace(path))
      {
        // Clearing the names makes the next maintenance pass remove all outputs.
        _outputNames = Array.Empty<string>();
        // The warning carries SetSourceFile as an action, so the user can pick a file directly
        // from the message.
        access.AddWarning("No source file specified.", "This component can't run until a source file containing data has been specified.", new MessageAction(SetSourceFile));
        return;
      }

      // Check if the path exists
      if (!File.Exists(path))
      {
        // When the file is missing or cannot be read, _outputNames keeps its old value, so the
        // outputs keep their shape.
        access.AddError("The source file could not be found.", "The file at '" + path + "' does not exist as far as Grasshopper can tell.");
        return;
      }

      // Read file
      byte[] contents;
      try
      {
        contents = File.ReadAllBytes(path);
      }
      catch (Exception e)
      {
        access.AddError("The source file could not be read.", "Grasshopper was unable to read the source file: " + e.Message);
        return;
      }

      // Parse file using interop
      var trees = TryParseDataFile(contents);
      // TryParseDataFile throws when reading fails. This check covers a null result or a file with
      // no blocks.
      if (trees.IsNullOrEmpty())
      {
        access.AddError("The source file could not be parsed.", "Grasshopper was unable to interpret the data inside the source file.");
        return;
      }

      // Set component data
      _outputNames = trees.Convert(nt => nt.Name);
      // If the block count differs from the output count, the outputs are reshaped and a new
      // solution is started instead of assigning data. For example, a file with 3 blocks and 0
      // outputs adds 3 outputs, and the next pass finds 3 equal to 3 and sets trees 0 to 2.
      if (_outputNames.Length != Parameters.OutputCount)
      {
        VariableParameterMaintenance();
        Expire();
        Document?.Solution.Start(SolutionMode.Regular);
        return;
      }
      // This pass runs when the count already matches, but it still updates the output names from
      // the file.
      VariableParameterMaintenance();
      for (int i = 0; i < trees.Length; i++)
        access.SetTree(i, trees[i].Tree);
    }

    public static (string Name, ITree Tree)[] TryParseDataFile(byte[] bytes)
    {
      string[] names;
      ITree[] trees;
      // A failed read throws a MessageException instead of returning null.
      if(!Grasshopper1.Instance.ReadDataFile(bytes, out names, out trees))
        throw new MessageException("File Reading Failure", "Could not read Grasshopper 1.0 data file");
      // Each name is paired with the tree at the same index, and the result has one entry per
      // name.
      var ret = new (string Name, ITree Tree)[names.Length];
      for (int i = 0; i < names.Length; i++)
        ret[i] = (names[i], trees[i]);
      return ret;
    }

    [UiName("Select Source"), UiInfo("Pick a source file location.")]
    public void SetSourceFile(IDocumentObject obj, Message message)
    {
      AssignAndSelectSource(ActiveSlot);
    }

    private void AssignAndSelectSource(FileSlot slot)
    {
      // The slot is set directly, without an undo record.
      ActiveSlot = slot;
      string source = GetFile(slot);
      // The dialog opens only when the slot has no path or its file is gone. An existing file is
      // simply reloaded.
      if (string.IsNullOrWhiteSpace(source) || !File.Exists(source))
      {
        OpenFileDialog dialog = new OpenFileDialog();
        dialog.Filters.Add(new FileFilter("Grasshopper 1.0 Data", new[] { ".ghdata" }));
        dialog.Title = $"Select file for the {slot} slot.";
        dialog.MultiSelect = false;
        if (dialog.Show() == DialogResult.Ok)
          SetFile(slot, dialog.FileName);
      }
      // This runs even if the dialog was cancelled, so the component re-evaluates and shows its
      // warning again.
      RespondToFileChange();
    }

    private void RespondToFileChange()
    {
      UpdateWatcher();
      Expire();
      Document document = Document;
      // With no document there is nothing to expire, so the watcher is dropped and its path is
      // cleared.
      if (document is null)
      {
        _lastWatcher?.Dispose();
        _lastWatcher = null;
        _lastWatcherPath = null;
        return;
      }
      // The expiry is handed to the document's solution as a delayed expire, instead of starting a
      // solution here.
      document.Solution.DelayedExpire(this);
    }
    #endregion
  }
}
