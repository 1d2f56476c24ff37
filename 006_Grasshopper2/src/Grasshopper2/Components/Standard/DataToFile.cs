/*
 * Writes the trees from any number of inputs into one Grasshopper data file at a chosen path. Each
 * input's name is stored with its tree. Inputs can be added or removed freely, and every input is
 * optional. Writing stops when no path is set, or when the file exists and Overwrite is off. The
 * path and the overwrite setting are kept in custom values, so they persist with the component.
 */
using System;
using Eto.Forms;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Undo;
using Grasshopper2.Interop;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Toolbar;
using Grasshopper2.Undo.Actions;
using GrasshopperIO;

namespace Grasshopper2.Components.Standard
{
  [IoId("00000000-f321-47fa-97f7-7889aa3f4334")]
  [Author("ObleDor")]
  public sealed class DataToFile : Component
  {
    public DataToFile() : base(new Nomen("Data To File", "Write various data trees to a Grasshopper data file.", "Params", "Util", 5, Rank.Normal))
    {
      // The getter already defaults to true. This constructor also writes the value explicitly.
      Overwrite = true;
    }
    public DataToFile(GrasshopperIO.IReader reader) : base(reader)
    { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddGeneric("First Input", "A", "First collection of data to write to the file.", Access.Tree, Requirement.MayBeMissing);
    }

    protected override void AddOutputs(OutputAdder outputs)
    { }

    protected override IAttributes CreateAttributes() => base.CreateAttributes();

    #region Variables
    public string FilePath
    {
      get => CustomValues.Get("FilePath", (string) null);
      set => CustomValues.Set("FilePath", value);
    }

    public bool Overwrite
    {
      get => CustomValues.Get("Overwrite", true);
      set => CustomValues.Set("Overwrite", value);
    }
    #endregion

    #region Input Panel and UI
    public override void AppendToInputPanel(InputPanel panel)
    {
      base.AppendToInputPanel(panel);
      using (panel.BeginCategory("File"))
      {
        string label = "No Target File…";
        // The label shows only the file name, not the folder.
        if (!string.IsNullOrWhiteSpace(FilePath)) label = System.IO.Path.GetFileName(FilePath);
        Label labelLabel = panel.AddLabel(label);
        labelLabel.TextColor = global::Eto.Drawing.SystemColors.Control.MoveTo(global::Eto.Drawing.SystemColors.ControlText, 0.5f);
        labelLabel.ToolTip = "Target file name.";
        Bar bar = panel.AddBar();
        bar.AddPushButton(null, new Nomen("Set File", "Assign a new target file.", "Path", "Path"), () => SetTargetFile(this, null));
        bar.AddRadioToggle(null, new Nomen("Overwrite File", "Allow this component to overwrite the data file if it already exists.", "Path", "Path"), Overwrite, state =>
        {
          Overwrite = state;
          // Only switching overwrite on triggers a rerun, because that is when a write that was
          // blocked can now proceed.
          if (state)
          {
            Expire();
            Document?.Solution.Start(SolutionMode.Regular);
          }
        });
      }
      panel.MoveCategoryBelow("File", "Name");
    }
    #endregion

    #region Parameter Management
    /// <summary>
    /// Parameters can be added or removed only on the input side. The component has no outputs.
    /// </summary>
    public override bool CanCreateParameter(Side side, int index) => side == Side.Input;
    public override bool CanRemoveParameter(Side side, int index) => side == Side.Input;

    public override void DoCreateParameter(Side side, int index, ActionList undo)
    {
      var param = new GenericParameter();
      Parameters.AddInput(param, index, undo);
    }

    public override void VariableParameterMaintenance()
    {
      for (int i = 0; i < Parameters.InputCount; i++)
      {
        IParameter param = Parameters.Input(i);
        string ordinal = (i + 1).ToEnglishOrdinal();
        // Every input is forced to MayBeMissing and renamed by its position, including inputs
        // added through DoCreateParameter.
        param.Requirement = Requirement.MayBeMissing;
        param.ModifyNameAndInfo(ordinal + " Input", ordinal + " collection of data to write to the file.");
      }
    }
    #endregion

    #region Component Operation
    protected override void Process(IDataAccess access)
    {
      // Check if we actually have a path
      string path = FilePath;
      if (string.IsNullOrWhiteSpace(path))
      {
        // The warning carries SetTargetFile as an action, so the user can pick a target file
        // directly from the message.
        access.AddWarning("No target file specified.", "This component can't run until a target file containing data has been specified.", SetTargetFile);
        return;
      }

      // Check if the file already exists, and if we can overwrite it.
      if (System.IO.File.Exists(path) && !Overwrite)
      {
        // An existing file is protected only when Overwrite is off. Otherwise it is replaced
        // without asking.
        access.AddWarning("The target file already exists.", "The file at '" + path + "' already exists and will not be overwritten.");
        return;
      }

      // Simple collection
      var names = new string[Parameters.InputCount];
      var trees = new ITree[Parameters.InputCount];
      for (int i = 0; i < Parameters.InputCount; i++)
      {
        names[i] = access.NameIn(i);
        access.GetITree(i, out var tree);
        trees[i] = tree;
        // A blank input name is stored as "??", so every block in the file has a name.
        if (string.IsNullOrWhiteSpace(names[i]))
          names[i] = "??";
      }

      // Convert to byte array via interop
      try
      {
        // The component's InstanceId is passed as the origin of the file.
        var contents = TryCreateDataFile(InstanceId, names, trees);
        // If the solution was cancelled while the file was being built, nothing is written.
        if (!access.Solution.Token.IsCancellationRequested)
          System.IO.File.WriteAllBytes(path, contents);
      }
      catch (Exception e)
      {
        access.AddError("The target file could not be written.", "Grasshopper was unable to write the target file: " + e.Message);
        return;
      }
    }

    public static byte[] TryCreateDataFile(Guid origin, string[] names, ITree[] trees)
    {
      return Grasshopper1.Instance.WriteDataFile(origin, names, trees);
    }

    [UiName("Specify Target"), UiInfo("Pick a target file location.")]
    public void SetTargetFile(IDocumentObject obj, Message message)
    {
      if (obj is DataToFile comp)
      {
        SaveFileDialog dialog = new SaveFileDialog();
        dialog.Filters.Add(new FileFilter("Grasshopper 1.0 Data", new[] { ".ghdata" }));
        dialog.Title = "Specify a target data file";
        if (dialog.Show() == DialogResult.Ok)
        {
          // Choosing the same path again returns early, so the component neither expires nor
          // reruns.
          if (string.Equals(comp.FilePath, dialog.FileName, StringComparison.Ordinal)) return;
          comp.FilePath = dialog.FileName;
          comp.Expire();
          comp.Document?.Solution.Start(SolutionMode.Regular);
        }
      }
    }
    #endregion
  }
}
