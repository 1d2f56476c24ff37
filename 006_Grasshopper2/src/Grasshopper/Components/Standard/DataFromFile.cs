/*
 * Reads a Grasshopper 1.0 data file and sends each named block of data in it to its own tree
 * output. The file path comes from one of four slots kept in CustomValues, and SourceIndex picks
 * the active slot. When AutoUpdate is on, a file watcher on the active path calls
 * RespondToFileChange, which refreshes the watcher, expires the component and starts a new
 * solution. Process parses the file and stores the block names in _outputNames, which
 * VariableParameterMaintenance then uses to add, remove and name outputs. When the number of
 * blocks differs from the number of outputs, Process rebuilds the outputs and queues another
 * solution instead of setting data in the same pass.
 */
using Eto.Drawing;
using Grasshopper.Diagnostics;
using Grasshopper.Data;
using Grasshopper.Doc;
using Grasshopper.Interop;
using Grasshopper.UI;
using Eto.Forms;
using GrasshopperIO;
using Grasshopper.UI.InputPanel;
using Grasshopper.UI.Toolbar;
using System.Drawing;
using Grasshopper.Extensions;
using System;
using Grasshopper.UI.Icon;
using System.IO;
using Color = Eto.Drawing.Color;

namespace Grasshopper.Components.Standard
{
  [IoId("00000000-304f-4153-94ac-221a9195c40e")]
  public sealed class DataFromFile : Component
  {
    #region fields

    /// <summary>
    /// Block names from the last parse. They are null until Process runs, so maintenance leaves the
    /// output count alone before that. An empty array, set when no source is given, removes every
    /// output the next time VariableParameterMaintenance runs.
    /// </summary>
    private string[] _outputNames = null;
    /// <summary>
    /// Handle returned by Folders.WatchFile. It is disposed when the path changes, when AutoUpdate
    /// is switched off, or when the component has no document.
    /// </summary>
    private IDisposable _lastWatcher = null;
    /// <summary>
    /// Path the current watcher was created for, which UpdateWatcher compares against
    /// CurrentSource.
    /// </summary>
    private string _lastWatcherPath = null;

    #endregion

    #region constructors

    /// <summary>
    /// Starts with no outputs; they appear only after a file has been parsed.
    /// </summary>
    public DataFromFile() : base(new Nomen("Data From File",
     "Read the contents of a Grasshopper data file.", "Params", "Util", 2))
    {
    }

    public DataFromFile(IReader reader) : base(reader)
    {
      // Create a new file watcher immediately after the component is
      // deserialised from file. This way we can immediately respond to 
      // file changes, instead of having to wait for re-serialisation of
      // the component, or some other time.
      UpdateWatcher();
    }

    #endregion

    #region methods

    /// <summary>
    /// Neither side has fixed parameters, because the outputs are built from the parsed block
    /// names.
    /// </summary>
    protected override void AddInputs(InputAdder inputs) { }
    protected override void AddOutputs(OutputAdder outputs) { }

    protected override IAttributes CreateAttributes() => base.CreateAttributes();

    #endregion

    #region properties

    /// <summary>
    /// Defaults to true when no value has been stored.
    /// </summary>
    public bool AutoUpdate
    {
      get => CustomValues.Get(nameof(AutoUpdate), true);
      set => CustomValues.Set(nameof(AutoUpdate), value);
    }

    /// <summary>
    /// Backed by CustomValues, like the four source paths and AutoUpdate; values outside 0 to 3
    /// make CurrentSource empty.
    /// </summary>
    public int SourceIndex
    {
      get => CustomValues.Get(nameof(SourceIndex), 0);
      set => CustomValues.Set(nameof(SourceIndex), value);
    }

    /// <summary>
    /// Null when the slot has never been assigned or has been cleared; the same holds for the other
    /// three slots.
    /// </summary>
    public string SourceA
    {
      get => CustomValues.Get<string>(nameof(SourceA), null);
      set => CustomValues.Set(nameof(SourceA), value);
    }

    public string SourceB
    {
      get => CustomValues.Get<string>(nameof(SourceB), null);
      set => CustomValues.Set(nameof(SourceB), value);
    }

    public string SourceC
    {
      get => CustomValues.Get<string>(nameof(SourceC), null);
      set => CustomValues.Set(nameof(SourceC), value);
    }

    public string SourceD
    {
      get => CustomValues.Get<string>(nameof(SourceD), null);
      set => CustomValues.Set(nameof(SourceD), value);
    }

    /// <summary>
    /// Maps the selected slot to its path and turns null into an empty string. For example, index 2
    /// with SourceC unset gives "".
    /// </summary>
    private string CurrentSource => SourceIndex switch
    {
      0 => SourceA ?? string.Empty,
      1 => SourceB ?? string.Empty,
      2 => SourceC ?? string.Empty,
      3 => SourceD ?? string.Empty,
      _ => string.Empty
    };

    #endregion

    #region input panel

    /// <summary>
    /// Builds two rows. The top row has one push option per slot plus the auto-update toggle, and
    /// the row below it has a matching clear button under each slot.
    /// </summary>
    public override void AppendToInputPanel(InputPanel panel)
    {
      base.AppendToInputPanel(panel);
      using (panel.BeginCategory("File"))
      {
        var radioBar = panel.AddBar(false);
        var clearBar = panel.AddBar(false);
        clearBar.ElementHeight = 8;

        // Takes a snapshot of the paths when the panel is built, so the tooltips describe the
        // slots as they were at that moment.
        var sources = new[] { SourceA, SourceB, SourceC, SourceD };
        var names = new[] { "A", "B", "C", "D" };
        var idons = new IIcon[]
        {
          AbstractIcon.FromResource("DataA", typeof(Folders)),
          AbstractIcon.FromResource("DataB", typeof(Folders)),
          AbstractIcon.FromResource("DataC", typeof(Folders)),
          AbstractIcon.FromResource("DataD", typeof(Folders)),
        };
        var ocols = new Color[]
        {
          OpenColor.Teal8,
          OpenColor.Teal6,
          OpenColor.Teal4,
          OpenColor.Teal2,
        };

        for (var s = 0; s < 4; s++)
        {
          // Copies the loop variable, because the lambdas below would otherwise all capture the
          // single shared s and see 4 when they run.
          var t = s;
          var ord = (s + 1).ToEnglishOrdinal();

          var topt = $"Assign a new data file to the {ord} slot.";
          if (!string.IsNullOrWhiteSpace(sources[s]))
            topt = $"Switch to the '{Path.GetFileNameWithoutExtension(sources[s])}' data file.";

          // Only a switch to on does anything. Selecting a slot also opens a file dialog if that
          // slot is empty or its file is missing.
          radioBar.AddPushOption
          (
            icon: idons[s],
            nomen: new Nomen($"Data {names[s]}", topt, "Files", "Files"),
            state: SourceIndex == s,
            stut: state => { if (state) AssignAndSelectSource(t); }
          ).OnColour = ocols[s];

          var clbt = $"Clear the file in the {ord} slot.";
          if (string.IsNullOrWhiteSpace(sources[s]))
            clbt = "This slot is already empty.";

          var clearButton = clearBar.AddPushButton
          (
            nomen: new Nomen($"Clear {names[s]}", clbt),
            clek: () =>
            {
              // Clearing an inactive slot only forgets its path. A recompute happens only when the
              // cleared slot is the active one.
              switch (t)
              {
                case 0: SourceA = null; if (t == SourceIndex) RespondToFileChange(); break;
                case 1: SourceB = null; if (t == SourceIndex) RespondToFileChange(); break;
                case 2: SourceC = null; if (t == SourceIndex) RespondToFileChange(); break;
                case 3: SourceD = null; if (t == SourceIndex) RespondToFileChange(); break;
                default: break;
              }
            }
          );
          clearButton.OffColour = OpenColor.Red9;
          clearButton.OnColour = OpenColor.Red6;
        }

        radioBar.AddSpacer();
        clearBar.AddSpacer();

        radioBar.AddPushOption
        (
          icon: null,
          nomen: new Nomen
          (
            name: "Automatic Update",
            info: "Enable automatic updates in response to file changes.",
            label: "Update",
            surname: "Update"
          ),
          state: AutoUpdate,
          stut: state =>
          {
            AutoUpdate = state;
            // Update the watcher before responding: turning AutoUpdate off disposes any existing
            // watcher, while turning it on creates one for the current path.
            UpdateWatcher();
            if (state) RespondToFileChange();
          }
        );

        clearBar.AddSpacer(Nomen.Empty, 26, 104);
      }
      panel.MoveCategoryBelow("File", "Name");
    }

    #endregion

    #region parameter management

    public override bool CanCreateParameter(Side side, int index) => false;
    public override bool CanRemoveParameter(Side side, int index) => false;
    public override void DoCreateParameter(Side side, int index) { }
    public override void DoRemoveParameter(Side side, int index) { }

    /// <summary>
    /// Adds generic tree outputs, or removes them from the end, until the count matches the block
    /// names, then sets each FallbackName to a block name. For example, a file with three blocks
    /// and one existing output gains two outputs.
    /// </summary>
    public override void VariableParameterMaintenance()
    {
      var names = _outputNames;
      if (names is not null)
      {
        while (Parameters.OutputCount < names.Length)
          Parameters.AddOutput(new Parameters.Standard.GenericParameter(new Nomen(string.Empty, string.Empty), Parameters.Access.Tree));
        while (Parameters.OutputCount > names.Length)
          Parameters.RemoveOutput(Parameters.OutputCount - 1);

        for (var i = 0; i < Parameters.OutputCount; i++)
          if (Parameters.Output(i).FallbackName != names[i])
            Parameters.Output(i).FallbackName = names[i];

        Attributes.Invalidate();
      }

      // Runs even when no names are known yet, such as right after deserialisation, so outputs
      // always carry ordinal names like "Second Output".
      for (var i = 0; i < Parameters.OutputCount; i++)
      {
        var output = Parameters.Output(i);
        var ordinal = (i + 1).ToEnglishOrdinal();
        output.ModifyNameAndInfo($"{ordinal} Output", $"The contents of the {ordinal} block of data in the file.");
      }

      Attributes.Invalidate();
    }

    #endregion

    #region core data handling

    /// <summary>
    /// Replaces the watcher only when the path differs from the watched one. An empty path or
    /// AutoUpdate being off leaves no new watcher, and AutoUpdate being off also disposes any
    /// existing watcher.
    /// </summary>
    private void UpdateWatcher()
    {
      var path = CurrentSource;
      // string.Equals is ordinal here, so a path that differs only in letter case still replaces
      // the watcher.
      if (_lastWatcher is not null && (!AutoUpdate || !string.Equals(path, _lastWatcherPath)))
      {
        _lastWatcher.Dispose();
        _lastWatcher = null;
      }

      if (string.IsNullOrWhiteSpace(path))
        return;
      if (!AutoUpdate)
        return;

      // A watcher that survived the check above already watches this same path and is kept.
      if (_lastWatcher is null)
      {
        // All four events route to the same handler, so deleting the file also reruns the
        // component, which then reports the missing file.
        _lastWatcher = Folders.WatchFile
        (
          path: path,
          created: _ => RespondToFileChange(),
          changed: _ => RespondToFileChange(),
          deleted: _ => RespondToFileChange(),
          renamed: _ => RespondToFileChange()
        );
        _lastWatcherPath = path;
      }
    }

    protected override void Process(IDataAccess access)
    {
      var path = CurrentSource;
      // The warning carries SetSourceFile as an action, so the user can pick a file straight from
      // the message.
      if (string.IsNullOrWhiteSpace(path))
      {
        _outputNames = new string[0];
        access.AddWarning("No source file specified.", "This component can't run until a source file containing data has been specified.",
          new MessageAction(SetSourceFile));
        return;
      }
      // On this error and on the ones below, _outputNames is left as it was, so the existing
      // outputs stay in place.
      if (!File.Exists(path))
      {
        access.AddError("The source file could not be found.", $"The file at '{path}' does not exist as far as Grasshopper can tell.");
        return;
      }

      byte[] bytes;
      try
      {
        bytes = File.ReadAllBytes(path);
      }
      catch (Exception e)
      {
        access.AddError("The source file could not be read.", $"Grasshopper was unable to read the source file: {e.Message}");
        return;
      }

      // TryParseDataFile throws when the reader rejects the bytes, so this check handles a result
      // that contains no blocks.
      var blocks = TryParseDataFile(bytes);
      if (blocks.IsNullOrEmpty())
      {
        access.AddError("The source file could not be parsed.", "Grasshopper was unable to interpret the data inside the source file.");
        return;
      }

      _outputNames = blocks.Convert(nt => nt.Name);
      // Data can't be set on outputs that don't exist yet, so the outputs are rebuilt and a fresh
      // solution computes with the corrected count.
      if (_outputNames.Length != Parameters.OutputCount)
      {
        VariableParameterMaintenance();
        Expire();
        Document?.Solution.Start();
        return;
      }
      else VariableParameterMaintenance();

      // Block i always goes to output i, matching the order the names were applied in maintenance.
      for (var i = 0; i < blocks.Length; i++)
        access.SetTree(i, blocks[i].Tree);
    }

    /// <summary>
    /// Pairs names and trees by index; it throws instead of returning null when the file can't be
    /// read.
    /// </summary>
    public static (string Name, ITree Tree)[] TryParseDataFile(byte[] bytes)
    {
      if (!Grasshopper1.Instance.ReadDataFile(bytes, out var names, out var trees))
        throw new Exception("Could not read Grasshopper 1.0 data file");

      var nts = new (string Name, ITree Tree)[names.Length];
      for (var i = 0; i < names.Length; i++)
        nts[i] = (names[i], trees[i]);
      return nts;
    }

    #endregion

    #region ui modifications

    [UiName("Select Source")]
    [UiInfo("Pick a source file location.")]
    public void SetSourceFile(IDocumentObject obj, Message message) => AssignAndSelectSource(SourceIndex);

    /// <summary>
    /// Clips the index, so 7 becomes 3. The dialog opens only if the chosen slot is empty or points
    /// to a missing file; cancelling it leaves the slot unchanged.
    /// </summary>
    private void AssignAndSelectSource(int index)
    {
      index = index.Clip(0, 3);
      SourceIndex = index;

      if (string.IsNullOrWhiteSpace(CurrentSource) || !File.Exists(CurrentSource))
      {
        var openFileDialog = new OpenFileDialog();
        openFileDialog.Filters.Add(new FileFilter("Grasshopper 1.0 Data", ".ghdata"));
        openFileDialog.Title = $"Select file for the {(index + 1).ToEnglishOrdinal()} slot.";
        openFileDialog.MultiSelect = false;
        if (openFileDialog.ShowDialog(Editor.ThisOrRhino) == DialogResult.Ok)
        {
          switch (index)
          {
            case 0: SourceA = openFileDialog.FileName; break;
            case 1: SourceB = openFileDialog.FileName; break;
            case 2: SourceC = openFileDialog.FileName; break;
            case 3: SourceD = openFileDialog.FileName; break;
          }
        }
      }

      // Runs even when the dialog was cancelled, so the watcher follows the newly selected slot
      // and the component recomputes.
      RespondToFileChange();
    }

    /// <summary>
    /// Outside a document there is no solution to start, so the watcher and its path are dropped
    /// and file events stop.
    /// </summary>
    private void RespondToFileChange()
    {
      UpdateWatcher();
      Expire();

      if (Document is { } doc)
        doc.Solution.Start();
      else
      {
        _lastWatcher?.Dispose();
        _lastWatcher = null;
        _lastWatcherPath = null;
      }
    }

    #endregion
  }
}
