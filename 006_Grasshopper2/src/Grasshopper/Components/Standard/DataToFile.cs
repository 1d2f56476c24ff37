/*
 * Writes every input tree, labelled with its input's name, into a Grasshopper 1.0 data file at
 * FilePath each time the component solves. Inputs can be added and removed by the user, and
 * maintenance renames them by position and makes them optional. Overwrite decides whether an
 * existing file may be replaced. SetTargetFile picks the path through a save dialog, then expires
 * the component and reruns it. The component has no outputs.
 */
using Grasshopper.Diagnostics;
using PathIO = System.IO.Path;
using SysFile = System.IO.File;
using Eto.Drawing;
using Grasshopper.Data;
using Grasshopper.Interop;
using Grasshopper.UI;
using Eto.Forms;
using GrasshopperIO;
using Grasshopper.Parameters;
using Grasshopper.Parameters.Standard;
using Grasshopper.UI.InputPanel;
using Grasshopper.UI.Toolbar;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using System;

namespace Grasshopper.Components.Standard
{
  [IoId("00000000-f321-47fa-97f7-7889aa3f4334")]
  public sealed class DataToFile : Component
  {
    public DataToFile() : base(new Nomen("Data To File",
     "Write various data trees to a Grasshopper data file.", "Params", "Util", 2))
    {
      // Stored explicitly so that new components save the flag in CustomValues.
      Overwrite = true;
    }

    public DataToFile(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddGeneric("First Input", "A", "First collection of data to write to the file.",
        Parameters.Access.Tree, Requirement.MayBeMissing);
    }

    protected override void AddOutputs(OutputAdder outputs) { }

    protected override IAttributes CreateAttributes() => base.CreateAttributes();

    public string FilePath
    {
      get => CustomValues.Get<string>(nameof(FilePath), null);
      set => CustomValues.Set(nameof(FilePath), value);
    }

    public bool Overwrite
    {
      get => CustomValues.Get(nameof(Overwrite), true);
      set => CustomValues.Set(nameof(Overwrite), value);
    }

    public override void AppendToInputPanel(InputPanel panel)
    {
      base.AppendToInputPanel(panel);
      using (panel.BeginCategory("File"))
      {
        // The label shows only the file name, not the full path.
        var path = "No Target File…";
        if (!string.IsNullOrWhiteSpace(FilePath))
          path = PathIO.GetFileName(FilePath);
        var label = panel.AddLabel(path);
        label.TextColor = SystemColors.Control.MoveTo(SystemColors.ControlText, 0.5f);
        label.ToolTip = "Target file name.";

        var radioBar = panel.AddBar(false);
        // Passes this component as obj, so that the type check in SetTargetFile succeeds.
        radioBar.AddPushButton(null, new Nomen("Set File", "Assign a new target file.", "Path", "Path"), () => SetTargetFile(this, null));
        radioBar.AddPushOption(null, new Nomen("Overwrite File",
          "Allow this component to overwrite the data file if it already exists.", "Path", "Path"), Overwrite, state =>
          {
            Overwrite = state;
            // Turning overwrite on reruns the component, so that a write skipped earlier happens
            // now; turning it off does not rerun.
            if (state)
            {
              Expire();
              Document?.Solution.Start();
            }
          });
      }
      panel.MoveCategoryBelow("File", "Name");
    }

    /// <summary>
    /// Only inputs can be added or removed; there are no outputs to manage.
    /// </summary>
    public override bool CanCreateParameter(Side side, int index) => side == Side.Input;
    public override bool CanRemoveParameter(Side side, int index) => side == Side.Input;

    public override void DoCreateParameter(Side side, int index)
    {
      var p = new GenericParameter();
      Parameters.AddInput(p, index);
    }

    public override void VariableParameterMaintenance()
    {
      // Update all parameter names and descriptions.
      for (var i = 0; i < Parameters.InputCount; i++)
      {
        var input = Parameters.Input(i);
        var ordinal = (i + 1).ToEnglishOrdinal();
        // Every input is optional, so an unconnected input doesn't stop the file from being
        // written.
        input.Requirement = Requirement.MayBeMissing;
        input.ModifyNameAndInfo($"{ordinal} Input", $"{ordinal} collection of data to write to the file.");
      }
    }

    protected override void Process(IDataAccess access)
    {
      var path = FilePath;
      if (string.IsNullOrWhiteSpace(path))
      {
        access.AddWarning("No target file specified.", "This component can't run until a target file containing data has been specified.",
          SetTargetFile);
        return;
      }
      if (SysFile.Exists(path) && !Overwrite)
      {
        access.AddWarning("The target file already exists.", $"The file at '{path}' already exists and will not be overwritten.");
        return;
      }

      // The names and trees arrays run in parallel, one entry per input, in input order.
      var names = new string[Parameters.InputCount];
      var trees = new ITree[Parameters.InputCount];
      for (var i = 0; i < Parameters.InputCount; i++)
      {
        names[i] = access.NameIn(i);
        access.GetITree(i, out var iter);
        trees[i] = iter;
        // An input without a name is stored as "??".
        if (string.IsNullOrWhiteSpace(names[i]))
          names[i] = "??";
      }

      try
      {
        var bytes = TryCreateDataFile(InstanceId, names, trees);
        // The bytes are built before the cancellation check, so a cancelled solution writes
        // nothing to disk.
        if (!access.Solution.Token.IsCancellationRequested)
          SysFile.WriteAllBytes(path, bytes);
      }
      catch (Exception e)
      {
        access.AddError("The target file could not be written.", $"Grasshopper was unable to write the target file: {e.Message}");
        return;
      }
    }

    public static byte[] TryCreateDataFile(Guid origin, string[] names, ITree[] trees) =>
      Grasshopper1.Instance.WriteDataFile(origin, names, trees);
    
    [UiName("Specify Target")]
    [UiInfo("Pick a target file location.")]
    public void SetTargetFile(IDocumentObject obj, Message message)
    {
      // The path is set on obj, which may be a component other than this one.
      if (obj is DataToFile component)
      {
        var saveFileDialog = new SaveFileDialog();
        saveFileDialog.Filters.Add(new FileFilter("Grasshopper 1.0 Data", ".ghdata"));
        saveFileDialog.Title = "Specify a target data file";
        if (saveFileDialog.ShowDialog(Editor.ThisOrRhino) == DialogResult.Ok)
        {
          // Choosing the same path again does nothing and doesn't rerun the component.
          if (string.Equals(component.FilePath, saveFileDialog.FileName, StringComparison.Ordinal))
            return;

          component.FilePath = saveFileDialog.FileName;
          component.Expire();
          component.Document?.Solution.Start();
        }
      }
    }
  }
}
