/*
 * Lets the user pick a constraints set and builds a ConstraintsSolver for it. If the solver
 * exposes a physical-system wrapper, the command asks for a .txt path and writes the wrapper's
 * debug info to that file.
 */
using ConstraintsUI.ConstraintsSDK;
using ConstraintsUI.ConstraintsSDK.Solver;
using Eto.Forms;
using Rhino;
using Rhino.Commands;
using Rhino.Input;
using Rhino.UI;

namespace ConstraintsUI.Commands
{
  [CommandStyle(Style.Hidden)]
  public class TestOutputConstraintsSystem : ConstraintsCreationCmd
  {
    public TestOutputConstraintsSystem()
    {
      Instance = this;
    }

    public static TestOutputConstraintsSystem Instance { get; private set; }

    public override string EnglishName => "TestOutputConstraintsSystem";

    protected override Result Run(RhinoDoc doc, RunMode mode)
    {
      if (!GetConstraintsSet(doc, out var constraintsGuid, true))
        return Result.Cancel;

      Constraints constraints = Constraints.FindConstraintsById(doc, constraintsGuid);
      // Failure, unlike the Cancel above, marks a picked id that FindConstraintsById could not
      // resolve to a set.
      if (constraints == null)
        return Result.Failure;

      // The solver is disposed when this block ends, after the file is written or the dialog is
      // dismissed.
      using (ConstraintsSolver constraintsSolver = new ConstraintsSolver(doc, constraints))
      {
        var pWrapper = constraintsSolver.PhysicalSystemWrapper;

        if(pWrapper != null)
        {
          SaveFileDialog sfd = new SaveFileDialog();
          sfd.Filters.Add(new FileFilter("Text file", ".txt"));
          sfd.CurrentFilter = sfd.Filters[0];

          if(sfd.ShowDialog(RhinoEtoApp.MainWindow) == DialogResult.Ok) 
          {
            pWrapper.WritePhysicalSystemDebugInfo(sfd.FileName);
          }
        }
      }

      return Result.Success;
    }
  }
}
