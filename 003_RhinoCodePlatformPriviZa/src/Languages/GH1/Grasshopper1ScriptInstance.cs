using System;
using System.Collections.Generic;
using System.Linq;
#if WINFORMS // context menus are Windows Forms menus: only in builds on the older SDK's Windows Forms build
using System.Windows.Forms;
#endif

using Grasshopper.GUI.Script;
using Grasshopper.Kernel;

using Rhino;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;

namespace RhinoCodePlatform.PriviZa.Languages.GH1
{
  /// <summary>
  /// This class will be instantiated on demand by the Script component.
  /// </summary>
  public class Grasshopper1ScriptInstance : GH_ScriptInstance
  {
    #region constants
    private const string RUN_METHOD = "RunScript";
    #endregion
    #region fields
    public RhinoDoc RhinoDocument;
    public GH_Document GrasshopperDocument;
    public IGH_Component Component;
    public int Iteration;
    #endregion
    #region public
    /// <summary>
    /// Print a string to the console.
    /// </summary>
    public virtual void Print(string text) { Console.WriteLine(text); }
    /// <summary>
    /// Print a formatted string to the console.
    /// </summary>
    public virtual void Print(string format, params object[] args) { Console.WriteLine(string.Format(format, args)); }
    /// <summary>
    /// Print useful information about an object instance to the console.
    /// </summary>
    public virtual void Reflect(object obj) { Console.WriteLine(GH_ScriptComponentUtilities.ReflectType_CS(obj)); }
    /// <summary>
    /// Print the signatures of all the overloads of a specific method to the console.
    /// </summary>
    public virtual void Reflect(object obj, string method_name) { Console.WriteLine(GH_ScriptComponentUtilities.ReflectType_CS(obj, method_name)); }

    public Grasshopper1ScriptInstance()
    {
      Initialize();
    }
    public sealed override void InvokeRunScript(IGH_Component owner, object rhinoDocument, int iteration, List<object> inputs, IGH_DataAccess DA)
    {
    }
    /// <summary>
    /// Arguments are passed to RunScript by position. Visible inputs come first, then visible
    /// outputs. A missing value falls back to the type's default value.
    /// </summary>
    public virtual void InvokeRunScript(RunContext context, Code code)
    {
      // If it is ever needed, use a compatability shim instead for different Rhino\Grasshopper versions.
      Component = context.Inputs.Get<GH_Component>("__gh_component__");
      // Component must be present in the inputs, or this line throws a null reference exception.
      GrasshopperDocument = Component.OnPingDocument();
      Iteration = context.Inputs.Get<IGH_DataAccess>("__gh_dataAccess__").Iteration;

      // Setting the RhinoDoc on the instance vs thread here. Not sure if follows Rhino.Runtime.Code standards.
      RhinoDocument = RhinoDoc.ActiveDoc;

      var method = GetType().GetMethod(RUN_METHOD,
        System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
      if (null == method)
        return;

      var args = new List<object>();
      var argIndexOffset = 0;
      foreach (var input in code.Inputs.OfType<GH.ScriptParam>())
      {
        if (input.IsHidden)
          continue;

        if (context.Inputs.TryGet(input, out var obj))
          args.Add(obj);
        else
          args.Add(input.ValueType.DefaultValue);

        // argIndexOffset ends up as the number of visible inputs, which is where the output
        // arguments start.
        argIndexOffset++;
      }
      foreach (var output in code.Outputs.OfType<GH.ScriptParam>())
      {
        if (output.IsHidden)
          continue;

        if (context.Outputs.TryGet(output, out var obj))
          args.Add(obj);
        else
          args.Add(output.ValueType.DefaultValue);
      }

      var argsArray = args.ToArray();
      method.Invoke(this, argsArray);

      var outputOffset = 0;
      // Hidden outputs are skipped here, matching the argument list built above.
      foreach (var output in code.Outputs.OfType<GH.ScriptParam>())
      {
        if (output.IsHidden)
          continue;

        context.Outputs.Set(output, argsArray[argIndexOffset + outputOffset], sanitize: true, clone: true);
        outputOffset++;
      }
    }
    /// <summary>
    /// Used for editors to get a context menu strip where to add additional menu items.
    /// </summary>
    /// <note>Rhino.Runtime.Code may not ever implement context menus for running code or its libraries.</note>
#if WINFORMS
    public virtual void AppendAdditionalMenuItems(ToolStripDropDown menu) { }
#endif
    /// <summary>
    /// Used for report to the component at runtime that there is a problem in the script code.
    /// </summary>
    public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text)
    {
      // Does nothing until InvokeRunScript has set Component.
      Component?.AddRuntimeMessage(level, text);
    }
    /// <summary>
    /// Used in the component and script ctor, overrides should not be public.
    /// </summary>
    public void InvokeDispose()
    {
      Dispose();
      GC.SuppressFinalize(this);
    }
    #endregion
    #region protected
    /// <summary>
    /// Code to run before <c>RunScript</c> is called, see <see cref="GH_ScriptInstance.Initialize"/>.
    /// </summary>
    protected virtual void Initialize() { }
    /// <summary>
    /// Code to run after each run result has been consumed by <see cref="GH_ScriptComponentBase"/>.
    /// See <seealso cref="GH_ScriptInstance.Dispose"/>.
    /// </summary>
    protected virtual void Dispose() { }
    #endregion protected
  }
}
