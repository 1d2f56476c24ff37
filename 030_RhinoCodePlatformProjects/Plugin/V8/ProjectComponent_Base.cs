using System;
using System.Collections.Generic;
using Grasshopper.Kernel;

namespace RhinoCodePlatform.PriviZa.Projects.Plugin
{
  /// <summary>
  /// A component of the project: one of its scripts. The project server reads the script (registering the
  /// component's inputs and outputs) and solves it; the component hands each step of its life to that script.
  /// </summary>
  public abstract class ProjectComponent_Base : GH_Component
  {
    readonly dynamic m_script;

    protected ProjectComponent_Base(string name, string nickname, string description, string category, string subCategory, string dataId)
      : base(name, nickname, description, category, subCategory)
    {
      var inputs = new Dictionary<string, object>
      {
        { "component", this },
        { "project", ProjectPlugin_Grasshopper.Project },
        { "scriptData", ProjectPlugin_Grasshopper.GetData(dataId) },
      };
      if (inputs["project"] != null && inputs["scriptData"] != null && ProjectInterop.TryInvoke("plugins/v1/gh/deserialize", inputs, out var output))
        m_script = output("script");
    }

    // The script registers the inputs and outputs when it is read.
    protected override void RegisterInputParams(GH_InputParamManager pManager) { }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager) { }

    protected override void BeforeSolveInstance()
    {
      if (m_script != null)
        m_script.BeforeSolve(this);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
      if (m_script == null)
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Component \"" + Name + "\" can not solve: no script project server reads its script");
        return;
      }
      m_script.Solve(this, DA);
    }

    protected override void AfterSolveInstance()
    {
      if (m_script != null)
        m_script.AfterSolve(this);
    }

    public override void AddedToDocument(GH_Document document)
    {
      base.AddedToDocument(document);
      if (m_script != null)
        m_script.AddedToDocument(this, document);
    }

    public override void RemovedFromDocument(GH_Document document)
    {
      if (m_script != null)
      {
        m_script.RemovedFromDocument(this, document);
        var inputs = new Dictionary<string, object>
        {
          { "component", this },
          { "project", ProjectPlugin_Grasshopper.Project },
          { "script", (object)m_script },
        };
        ProjectInterop.TryInvoke("plugins/v1/gh/dispose", inputs, out _);
      }
      base.RemovedFromDocument(document);
    }
  }
}
