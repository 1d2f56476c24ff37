// Stand-in for the older node editor's SDK: the base of components. Its constructor registers the
// inputs and outputs; a solution collects the inputs' data, calls BeforeSolveInstance, SolveInstance
// once per step that the inputs' access kinds give (one item, one list or the whole tree per input,
// shorter inputs repeating their last item or branch), then AfterSolveInstance, keeping the outputs
// and the runtime messages; an exception of the component becomes an error message on it.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
#if WINFORMS
using System.Windows.Forms;
#endif
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Rhino;

namespace Grasshopper.Kernel
{
  public abstract partial class GH_Component : GH_ActiveObject, IGH_Component
  {
    private bool m_computing;

    protected GH_Component(string name, string nickname, string description, string category, string subCategory)
      : base(name, nickname, description, category, subCategory)
    {
      Params = new GH_ComponentParamServer(this);
      RegisterInputParams(new GH_InputParamManager(this));
      RegisterOutputParams(new GH_OutputParamManager(this));
    }

    protected GH_Component() : this(string.Empty, string.Empty, string.Empty, string.Empty, string.Empty) { }

    public GH_ComponentParamServer Params { get; }

    /// <summary>The index of the input whose data sets the outputs' tree layout, or -1 for none.</summary>
    public int PrincipalParameterIndex { get; set; } = -1;

    /// <summary>
    /// How many times SolveInstance has been called in the current solution (1 during the first call).
    /// </summary>
    public int RunCount { get; private set; }

    protected virtual string HelpDescription => Description;

    /// <summary>
    /// A short text the editor shows under the component.
    /// </summary>
    public string Message { get; set; }

    protected abstract void RegisterInputParams(GH_InputParamManager pManager);
    protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
    protected abstract void SolveInstance(IGH_DataAccess DA);
    protected virtual void BeforeSolveInstance() { }
    protected virtual void AfterSolveInstance() { }

    public override void CreateAttributes() => m_attributes = new GH_ComponentAttributes(this);

    /// <summary>The preview drawn in the host's viewports (there are none here).</summary>
    public virtual void DrawViewportWires(IGH_PreviewArgs args) { }
    public virtual void DrawViewportMeshes(IGH_PreviewArgs args) { }

    public static double DocumentTolerance() => RhinoDoc.ActiveDoc?.ModelAbsoluteTolerance ?? 0.01;
    public static double DocumentAngleTolerance() => RhinoDoc.ActiveDoc?.ModelAngleToleranceRadians ?? Math.PI / 180.0;

    public override void ClearData()
    {
      foreach (var param in Params)
        param.ClearData();
      ClearRuntimeMessages();
    }

    public override void CollectData()
    {
      foreach (var param in Params.Input)
        param.CollectData();
    }

    /// <summary>
    /// A component does not expire itself while it is solving; the solution in progress stands.
    /// </summary>
    public override void ExpireSolution(bool recompute)
    {
      if (!m_computing)
        base.ExpireSolution(recompute);
    }

    public override void ComputeData()
    {
      foreach (var param in Params.Output)
        param.ClearData();
      ClearRuntimeMessages();
      RunCount = 0;
      m_computing = true;
      try
      {
        BeforeSolveInstance();
        var missing = Params.Input.Where(p => !p.Optional && p.VolatileDataCount == 0).ToList();
        foreach (var param in missing)
          AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input parameter " + param.NickName + " failed to collect data");
        if (missing.Count == 0)
          SolveAllIterations();
        AfterSolveInstance();
      }
      catch (Exception e)
      {
        // The editor turns the component's exception into an error message on it; the solution goes on.
        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, e.GetBaseException().Message);
      }
      finally
      {
        m_computing = false;
      }
    }

    /// <summary>
    /// Task-capable components go through the steps twice, see GH_TaskCapableComponent.
    /// </summary>
    internal virtual void SolveAllIterations() => RunIterations();

    internal void RunIterations()
    {
      RunCount = 0;
      foreach (var access in GH_ComponentDataAccess.Iterations(this))
      {
        RunCount++;
        SolveInstance(access);
        access.ApplyGapLogic();
      }
    }

    #region menus
#if WINFORMS
    public override void AppendAdditionalMenuItems(ToolStripDropDown menu) => AppendAdditionalComponentMenuItems(menu);

    protected virtual void AppendAdditionalComponentMenuItems(ToolStripDropDown menu) { }

    public static ToolStripMenuItem Menu_AppendItem(ToolStripDropDown menu, string text, EventHandler click, bool enabled, bool @checked)
    {
      var item = new ToolStripMenuItem(text) { Enabled = enabled, Checked = @checked };
      if (click is object)
        item.Click += click;
      menu.Items.Add(item);
      return item;
    }
#endif
    #endregion
  }
}
