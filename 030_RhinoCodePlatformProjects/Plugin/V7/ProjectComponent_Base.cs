using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Runtime;
using RhinoCodePlatform.PriviZa.Projects.Plugin.Legacy;

namespace RhinoCodePlatform.PriviZa.Projects.Plugin
{
  /// <summary>
  /// A Python 2 component of a project built for Rhino 7 hosts. Each solution step runs its script (embedded,
  /// Base64) with the host's Python: each input is the variable of its name, "ghdoc" the document that keeps the
  /// geometry the script adds and "ghenv" the script's environment; each output is read from the variable of its
  /// name, the id of an object the script added to ghdoc giving that object's geometry.
  /// </summary>
  public abstract class ProjectComponent_Base : GH_Component
  {
    readonly string m_script;

    PythonScript m_python;

    protected ProjectComponent_Base(string name, string nickname, string description, string category, string subCategory, string script)
      : base(name, nickname, description, category, subCategory)
    {
      m_script = Encoding.UTF8.GetString(Convert.FromBase64String(script));
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
      if (m_python == null)
      {
        m_python = PythonScript.Create();
        if (m_python == null)
        {
          AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Component \"" + Name + "\" can not solve: the host has no Python");
          return;
        }
        m_python.SearchPaths = ProjectLibs.AddTo(m_python.SearchPaths);
      }

      var document = new ProxyDocument();
      for (int i = 0; i < Params.Input.Count; i++)
        m_python.SetVariable(Params.Input[i].NickName, GetInput(DA, i));
      m_python.SetVariable("ghdoc", document);
      m_python.SetVariable("ghenv", new ScriptEnv(document, this, DA));

      if (!m_python.ExecuteScript(m_script))
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Component \"" + Name + "\": its script failed");
        return;
      }

      for (int i = 0; i < Params.Output.Count; i++)
      {
        var name = Params.Output[i].NickName;
        var value = m_python.ContainsVariable(name) ? m_python.GetVariable(name) : null;
        if (value is IEnumerable values && !(value is string))
          DA.SetDataList(i, values.Cast<object>().Select(document.Objects.Resolve).ToList());
        else
          DA.SetData(i, document.Objects.Resolve(value));
      }
    }

    object GetInput(IGH_DataAccess DA, int index)
    {
      if (Params.Input[index].Access == GH_ParamAccess.item)
      {
        IGH_Goo item = null;
        DA.GetData(index, ref item);
        return item?.ScriptVariable();
      }
      var list = new List<IGH_Goo>();
      DA.GetDataList(index, list);
      return list.Select(goo => goo?.ScriptVariable()).ToList();
    }
  }
}
