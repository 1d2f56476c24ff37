/*
 * Serves as the base class for script instances that run inside Grasshopper2 components. Each
 * Invoke method puts the given RunContext into a per-thread slot, calls a hook or the script, and
 * clears the slot in a finally block. As a result, Access, Print and the message helpers see a
 * context only while such a call is running on that thread. InvokeRunScript finds a method named
 * RunScript by reflection, fills its arguments from the visible inputs and then the visible
 * outputs, and copies the output slots back into the context afterwards.
 */
using System;
using System.Diagnostics;
using System.Linq;

using Grasshopper2.Components;
using Grasshopper2.Display;
using Grasshopper2.UI.InputPanel;

using Rhino.Runtime.Code.Execution;

using RhinoCodePlatform.GH;
using RhinoCodePlatform.PriviZa.Languages.GH2.Contexts;
using System.Threading;
using System.Reflection;
using System.Collections.Generic;
using Rhino.Runtime.Code;

namespace RhinoCodePlatform.PriviZa.Languages.GH2
{

  public abstract class Grasshopper2ScriptInstance : GH_ScriptInstance
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected readonly ThreadLocal<RunContext> m_context = new ThreadLocal<RunContext>();

    #region convenience
    public Component Component { get; private set; }
    public global::Grasshopper2.Doc.Document Document { get; private set; }
    public Rhino.RhinoDoc RhinoDocument { get; private set; }
    /// <summary>
    /// Null when no context is set or when the context is not an IGrasshopper2ProcessContext, so
    /// Solution, Callstack and CustomData are null in those cases too.
    /// </summary>
    public IDataAccess Access
      => m_context.Value is IGrasshopper2ProcessContext ctx ? ctx.DataAccess : null;

    public global::Grasshopper2.Doc.Solution Solution => Access?.Solution;
    public global::Grasshopper2.Doc.CallStack Callstack => Access?.Callstack;
    public global::Grasshopper2.Doc.FleetingCustomData CustomData => Access?.CustomData;
    #endregion

    #region backwards compatibility
    /// <summary>
    /// Outside a run there is no Access, so these properties report 0 instead of throwing.
    /// </summary>
    public int Iterations => Access?.Iterations ?? 0;
    public int Iteration => Access?.Index ?? 0;
    #endregion

    #region constructors
    public Grasshopper2ScriptInstance()
    {
      // A virtual call made from the base constructor, so an override runs before the derived
      // constructor body.
      Initialize();
    }
    /// <summary>
    /// Covers both public and non-public instance methods, so RunScript may be private in a derived
    /// script class.
    /// </summary>
    private const BindingFlags RUN_FLAGS = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public;
    public const string RUN_METHOD = "RunScript";
    #endregion

    #region overrides
    public virtual void AppendToInputPanel(InputPanel panel) { }
    public override void BeforeRun() { }
    public override void AfterRun() { }
    public override void Draw(DisplayBag bag, CancellationToken token) { }
    #endregion

    #region additional methods
    public virtual void Print(string text)
    {
      var ctx = m_context.Value;
      if (ctx is not null)
      {
        ctx.WriteLine(text);
        return;
      }
      // With no context on this thread, such as during Initialize, the text goes to the console
      // instead.
      Console.WriteLine(text);
    }
    public virtual void Print(string format, params object[] args)
    {
      Print(string.Format(format, args));
    }
    #endregion

    #region script action invokers
    public virtual void InvokeBeforeRun(RunContext context)
    {
      // make this ready before this step
      var proxyenv = default(Legacy.ProxyScriptEnv);
      // If there is no "ghenv" input, proxyenv stays null, and Component and Document become null.
      context.Inputs.TryGet("ghenv", out proxyenv);
      Component = proxyenv?.Component;
      Document = Component?.Document;
      RhinoDocument = Rhino.RhinoDoc.ActiveDoc;

      m_context.Value = context;
      try
      {
        this.BeforeRun();
      }
      finally
      {
        // Cleared even if BeforeRun throws, so a later call on the same thread never sees a stale
        // context.
        m_context.Value = null;
      }
    }
    public virtual void InvokeAfterRun(RunContext context)
    {
      m_context.Value = context;
      try
      {
        this.AfterRun();
      }
      finally
      {
        m_context.Value = null;
      }
    }
    public virtual void InvokeRunScript(RunContext context, Code code)
    {
      m_context.Value = context;
      try
      {
        // find script method named RunScript
        var method = this.GetType().GetMethod(RUN_METHOD, RUN_FLAGS);
        // A script without RunScript returns quietly here and leaves the outputs untouched.
        if (method is null) return;

        // now populate the arguments
        var args = new List<object>();

        // first the inputs

        int inputCount = 0;
        // RunScript's parameters must be the visible inputs in order, followed by the visible
        // outputs. For example, 2 visible inputs, 1 hidden input and 2 outputs give 4 arguments.
        foreach (var param in code.Inputs.OfType<ScriptParam>())
        {
          if (param.IsHidden) continue;
          if (context.Inputs.TryGet(param, out var value))
            args.Add(value);
          else
            args.Add(param.ValueType.DefaultValue);
          // Only visible inputs are counted, and the count is the offset where output arguments
          // start.
          ++inputCount;
        }

        foreach (var param in code.Outputs.OfType<ScriptParam>())
        {
          if (param.IsHidden) continue;
          // Output slots start with any existing value or the type default, so ref and out
          // parameters have a value going in.
          if (context.Outputs.TryGet(param, out var value))
            args.Add(value);
          else
            args.Add(param.ValueType.DefaultValue);
        }

        var argarray = args.ToArray();
        // Reflection writes ref and out parameter results back into argarray, which is why the
        // array is kept and read afterwards.
        method.Invoke(this, argarray);

        var ix = 0;
        foreach (var param in code.Outputs.OfType<ScriptParam>())
        {
          if (param.IsHidden) continue;
          // With 2 visible inputs, the first visible output is read from argarray[2], the second
          // from argarray[3].
          context.Outputs.Set(param, argarray[inputCount + ix], true, true);
          ++ix;
        }
      }
      finally
      {
        m_context.Value = null;
      }
    }

    /// <summary>
    /// Disposes the per-thread slot first, so any use of m_context after this call fails.
    /// </summary>
    public void InvokeDispose()
    {
      m_context.Dispose();
      Dispose();
      GC.SuppressFinalize(this);
    }
    #endregion

    #region protected methods
    /// <inheritdoc cref="RhinoCodePlatform.GH.IGH_ProcessContext.AddRemark(string, string)"/>
    protected void AddRemark(string text, string details = null) => Access?.AddRemark(text, details);
    /// <inheritdoc cref="RhinoCodePlatform.GH.IGH_ProcessContext.AddWarning(string, string)"/>
    protected void AddWarning(string text, string details = null) => Access?.AddWarning(text, details);
    /// <inheritdoc cref="RhinoCodePlatform.GH.IGH_ProcessContext.AddError(string, string)"/>
    protected void AddError(string text, string details = null) => Access?.AddError(text, details);
    /// <inheritdoc cref="RhinoCodePlatform.GH.IGH_ProcessContext.SetProgress(int)"/>
    protected void SetProgress(int percentage) => Access?.SetProgress(percentage);
    /// <summary>
    /// Override hooks: Initialize runs from the constructor and Dispose runs from InvokeDispose.
    /// </summary>
    protected virtual void Initialize() { }
    protected virtual void Dispose() { }
    #endregion
  }
}
