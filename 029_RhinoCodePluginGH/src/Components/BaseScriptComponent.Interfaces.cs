using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Drawing;
using System.Text;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;

using Rhino;
using Rhino.UI;
using Rhino.Commands;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Text;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code.Diagnostics;

using RhinoCodePluginGH.Types;
using RhinoCodePluginGH.Parameters;

using RhinoCodePlatform.GH;
using RhinoCodePlatform.GH.Context;
using RhinoCodePlatform.PriviZa.Languages.GH1;
using RhinoCodePlatform.PriviZa.Languages.GH1.Legacy;

using Err = System.Exception;

using RhinoCodePlatform.GH1;
using Grasshopper1 = RhinoCodePlatform.PriviZa.Languages.GH1.Grasshopper1;

namespace RhinoCodePluginGH.Components
{
  /// <summary>
  /// Grasshopper Script Editor component
  /// </summary>
  public abstract partial class BaseScriptComponent<TScriptParam, TLibraryParam> : GH_Component, IScriptObject, IScriptComponent, IScriptAttribute, IScriptCommand, IGH_VariableParameterComponent
    where TScriptParam : BaseScriptParam, new()
    where TLibraryParam : BaseScriptLibraryParam, new()
  {
    void SetInputs(IGH_DataAccess da, RunContext context)
    {
      // Inputs are cleared first so variables from a previous solution, or a removed param, do not
      // linger.
      Grasshopper1Script.ResetInputs(context);
      // Data-access indices count every input, including the script and library params, so
      // variable params start after them.
      int i = GetFirstInputIndex();

      foreach (var param in Params.Input.OfType<ScriptVariableParam>())
      {
        Grasshopper1Script.SetInput(da, context, param, i, param.VariableName);
        i++;
      }

#pragma warning disable CS0618 // Compatibility
      // Set after the variable inputs so this name always holds the environment object, even if a
      // param uses the same name.
      context.Inputs.Set("ghenv", new ProxyScriptEnv(Context.ProxyDocument, da), false, false);
#pragma warning restore CS0618 // Compatibility
    }

    void SetScriptOutput(IGH_DataAccess da, Code code)
    {
      if (UsingScriptOutputParam)
      {
        var script = new Grasshopper1Script(code)
        {
          MarshInputs = MarshInputs,
          MarshOutputs = MarshOutputs,
          MarshGuids = MarshGuids,
        };

        // With an external script input the script's own title and description are kept; otherwise
        // the component's names are applied.
        if (!UsingScriptInputParam)
        {
          script.Title = NickName;
          script.NickName = NickName;
          script.Description = Description;
        }

        da.SetData(0, new ScriptType(script));
      }
    }

    void SetStandardOutput(IGH_DataAccess da, string output, bool? graftOutputs = null)
    {
      if (UsingStandardOutputParam)
      {
        // An explicit argument overrides the component's graft setting for this call only.
        bool graft = graftOutputs is bool g ? g : GraftStandardOutputLines;
        if (graft)
          da.SetDataList(GetStandardOutputParamIndex(), output.ToLines(false));
        else
          da.SetData(GetStandardOutputParamIndex(), output.TrimEndNewLine());
      }
    }

    void AppendStandardOutput(string output)
    {
      if (UsingStandardOutputParam)
      {
        // Null or empty text adds nothing, so no blank line or empty item appears.
        if (string.IsNullOrEmpty(output)) return;

        int outputParamIndex = GetStandardOutputParamIndex();
        var outputParam = Params.Output[outputParamIndex];
        var structure = outputParam.VolatileData;
        // Appends to the last branch of the output's volatile data, so printed text accumulates
        // after earlier output from the same solution. Assumes at least one path exists.
        var path = structure.get_Path(structure.PathCount - 1);
        var branch = structure.get_Branch(path);
        if (GraftStandardOutputLines)
        {
          foreach (string line in output.ToLines(false))
            branch.Add(new GH_String(line));
        }
        else
        {
          if (branch.Count < 1)
          {
            branch.Add(new GH_String(output.TrimEndNewLine()));
          }
          else
          {
            // In non-grafted mode the branch holds a single joined string: the last item is
            // removed and replaced by itself plus the new text on a new line. Example: "a" then
            // "b\n" becomes "a\r\nb" on Windows.
            int lastIndex = branch.Count - 1;
            // The cast assumes every item in this branch is a GH_String, as only GH_String items
            // are added here.
            var last = (GH_String)branch[lastIndex];
            branch.RemoveAt(lastIndex);
            var sb = new StringBuilder();
            if (!string.IsNullOrEmpty(last.Value))
              sb.AppendLine(last.Value.TrimEndNewLine());
            sb.Append(output);
            branch.Add(new GH_String(sb.ToString().TrimEndNewLine()));
          }
        }
      }
    }

    void SetOutputs(RunContext context, IGH_DataAccess da)
    {
      // Variable outputs start after the special outputs; the index runs in step with the skipped
      // sequence so each value lands on its own param. Cast throws if a non-variable param sits
      // past that point.
      int i = GetFirstOutputIndex();

      foreach (var param in Params.Output.Skip(GetFirstOutputIndex()).Cast<ScriptVariableParam>())
      {
        Grasshopper1Script.SetOutput(context, da, i, param.VariableName, param.ExpandsItems);
        i++;
      }

      // Clears output values so the next solution does not see results from this one.
      context.Outputs.ResetValues();
    }

    /// <summary>
    /// Adds a runtime message to `this` Instance of <see cref="GH_Component"/>.
    /// </summary>
    /// <param name="warning">Warning message to add to `this` Instance of <see cref="GH_Component"/></param>
    public void AddMessageForWarnings(string warning)
    {
      AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, warning);
    }

    #region IScriptCommand implementation

    Command IScriptCommand.Command => m_command;

    /// <summary>
    /// Falls back to the Rhino document of the Grasshopper document when no arguments were given;
    /// may be null if the component is not in a document.
    /// </summary>
    RhinoDoc IScriptCommand.Document => m_doc ?? OnPingDocument()?.RhinoDocument;

    RunMode IScriptCommand.Mode => m_runMode;

    LanguageSpec IScriptCommand.LanguageSpec => ((IScriptComponent)this).LanguageSpec;

    void IScriptCommand.SetArguments(Command command, RhinoDoc doc, RunMode mode)
    {
      m_hasArguments = true;
      m_command = command;
      m_doc = doc;
      m_runMode = mode;
    }
    #endregion

    #region IScriptComponent implementation

    Guid IScriptComponent.Id => InstanceGuid;

    Uri IScriptComponent.Base => m_baseUri;

    /// <summary>
    /// Name and NickName both map to NickName. Null is stored as an empty string.
    /// </summary>
    string IScriptComponent.Name { get => NickName; set => NickName = value ?? string.Empty; }
    string IScriptComponent.NickName { get => NickName; set => NickName = value ?? string.Empty; }
    string IScriptComponent.Description { get => Description; set => Description = value ?? string.Empty; }
    LanguageSpec IScriptComponent.LanguageSpec { get => Context.GetLanguageSpec(); set => Context.SetLanguageSpec(value ?? LanguageSpec.Any); }
    string IScriptComponent.Text { get => Context.Script?.Text; set => SetSource(value ?? string.Empty); }
    Uri IScriptComponent.Uri => m_baseUri;
    bool IScriptComponent.MarshInputs { get => MarshInputs; set => MarshInputs = value; }
    bool IScriptComponent.MarshOutputs { get => MarshOutputs; set => MarshOutputs = value; }
    bool IScriptComponent.MarshGuids { get => MarshGuids; set => MarshGuids = value; }

    IEnumerable<IScriptParameter> IScriptComponent.Inputs => Params.Input.OfType<ScriptVariableParam>();
    IEnumerable<IScriptParameter> IScriptComponent.Outputs => Params.Output.OfType<ScriptVariableParam>();

    /// <summary>
    /// Rebuilds the set on every read. Each library's language is initialised before the library is
    /// created from it. A HashSet drops duplicates only when libraries compare equal.
    /// </summary>
    IEnumerable<ILanguageLibrary> IScriptComponent.SharedLibraries
    {
      get
      {
        if (UsingLibraryInputParam)
        {
          var libraries = new HashSet<ILanguageLibrary>();

          // Data of any other type in the library input is ignored and yields an empty set.
          if (Params.Input[GetInputLibraryParamIndex()].VolatileData is GH_Structure<ScriptLibraryType> structure)
          {
            foreach (var libValue in structure.OfType<ScriptLibraryType>())
            {
              Context.InitLanguages(OnPingDocument(), libValue.Value.LanguageSpec);
              libraries.Add(libValue.Value.CreateLibrary());
            }
          }

          return libraries;
        }

        return Enumerable.Empty<ILanguageLibrary>();
      }
    }
    #endregion

    bool IScriptAttribute.ShowProgress(float progress, string message)
    {
      return ((IScriptAttribute)Attributes).ShowProgress(progress, message);
    }

    bool IScriptObject.HasExternScript { get => UsingScriptInputParam; set => UsingScriptInputParam = value; }
    bool IScriptObject.CaptureScript { get => UsingScriptOutputParam; set => UsingScriptOutputParam = value; }
    bool IScriptObject.CaptureOutput { get => UsingStandardOutputParam; set => UsingStandardOutputParam = value; }
    bool IScriptObject.GraftOutput { get => GraftStandardOutputLines; set => GraftStandardOutputLines = value; }

    bool IScriptObject.HasScript => Context.HasScript;
    bool IScriptObject.HasErrors => this.RuntimeMessages(GH_RuntimeMessageLevel.Error).Any();

    bool IScriptObject.TryGetCode(out Code code)
    {
      return Context.TryGetCode(out code);
    }

    void IScriptObject.ParamsApply()    => Context.OnScriptObjectChanged();

    void IScriptObject.ParamsCollect()  => Context.OnScriptChanged();

    void IScriptObject.RecordScriptState(string name)
    {
      RecordScriptUndoEvent(name);
    }

    Task IScriptObject.ReBuild() => ((IScriptObject)this).ReBuild(BuildKind.Run);

    /// <summary>
    /// Records the build kind in the shared script context before building so the build uses it.
    /// </summary>
    Task IScriptObject.ReBuild(BuildKind kind)
    {
      ScriptContext.SolutionKind = kind;
      PreBuild(kind);

      return Task.CompletedTask;
    }

    Task IScriptObject.ReCompute() => ((IScriptObject)this).ReCompute(BuildKind.Run);

    /// <summary>
    /// Sets the kind, then expires with a recompute; runs synchronously and returns an already
    /// completed task.
    /// </summary>
    Task IScriptObject.ReCompute(BuildKind kind)
    {
      ScriptContext.SolutionKind = kind;
      ExpireSolution(true);

      return Task.CompletedTask;
    }

    void IScriptObject.Expire()
    {
      if (Context.TryGetCode(out Code code))
        code.ExpireCache();
    }

    void IScriptObject.ReDraw()
    {
      OnDisplayExpired(true);
    }

    #region IScriptObject error handling

    /// <summary>
    /// Converts the component bounds from canvas to control to screen coordinates, using the active
    /// canvas, not the one hosting this component.
    /// </summary>
    Eto.Drawing.Rectangle IScriptObject.GetBounds()
    {
      var rect = Instances.ActiveCanvas.Viewport.ProjectRectangle(Attributes.Bounds);

      var drawingRect = new System.Drawing.Rectangle((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height);
      drawingRect = Instances.ActiveCanvas.RectangleToScreen(drawingRect);

      return drawingRect.ToEtoScreen();
    }

    void IScriptObject.AddError(Diagnosis diagnosis)
    {
      foreach(var diag in diagnosis)
      {
        string message = FormatDiagnosticMessage(diag);
        switch (diag.Id)
        {
          // build
          case "RCODE_EXEC03": 
            message = "Error building script: " + message; 
            break;
          // executed
          case "RCODE_EXEC04": 
            message = "Error executing script: " + message; 
            break;
        }
        AddRuntimeMessage(Grasshopper1.GetRuntimeMessageLevel(diag.Severity), message);
      }
    }

    /// <summary>
    /// The build context is not used; messages are the same as for a plain diagnosis.
    /// </summary>
    void IScriptObject.AddError(BuildContext c, Diagnosis diagnosis)
    {
      ((IScriptObject)this).AddError(diagnosis);
    }

    void IScriptObject.AddError(BuildContext context, Err exception)
    {
      var prefix = GetPrefix(context);
      switch (exception)
      {
        case DebugStopException _:
          AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Debug Stopped");
          break;
        case ParamConverterException pe: 
          AddRuntimeMessage(GH_RuntimeMessageLevel.Error, pe.Message);
          break;
        case CompileException ce: 
          // Only the first diagnostic is reported, with its position; without any, the generic
          // message with the exception type is used.
          var diag = ce.Diagnosis.FirstOrDefault();
          if (diag is not null)
          {
            // Add more details with line numbers.
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"{prefix}: {FormatDiagnosticMessage(diag)}");
            break;
          }
          goto default;
        case ExecuteException ee:
          // Without a known position the generic message with the exception type name is used.
          if (ee.Position != TextPosition.None)
          {
            // Add more details with line numbers.
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"{prefix}: {FormatMessage(exception.Message, ee.Position)}");
            break;
          }
          goto default;
        default: 
          AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"{prefix} ({exception.GetType().Name}): {exception.Message}");
          break;
      }
    }

    private void AddDiagnosisError(BuildContext c, Diagnosis diagnosis)
    {
      foreach (var diag in diagnosis)
      {
        string message = FormatDiagnosticMessage(diag);
        AddRuntimeMessage(Grasshopper1.GetRuntimeMessageLevel(diag.Severity), message);
      }
    }

    private static string GetPrefix(BuildContext context)
    {
      // Run contexts get a prefix by build kind; any other context is treated as a build error.
      if (context is RunContext)
      {
        switch (context.BuildKind)
        {
          case BuildKind.Debug: return "Error debugging script";
          case BuildKind.Profile: return "Error profiling script";
          default: return "Error running script";
        }
      }
      else
      {
        return "Error building script";
      }
    }

    private static string FormatDiagnosticMessage(Diagnostic diagnostic)
    {
      string message = diagnostic.Message;
      if (diagnostic.HasReference)
        message = FormatMessage(diagnostic.Message, diagnostic.Reference.Position);

      return message;
    }

    /// <summary>
    /// Example: "Bad name" at a position prints as "Bad name " followed by the position's own text
    /// form.
    /// </summary>
    private static string FormatMessage(string message, TextPosition position)
    {
      return string.Format("{0} {1}", message, position);
    }
    #endregion

    void IScriptObject.Modify()
    {
      OnPingDocument()?.Modified();
    }

    void IScriptObject.Save()
    {
      var document = OnPingDocument();

      // Saves only when there are unsaved changes; an unsaved file prompts Save As. Auto-save
      // files are removed only after a successful save.
      if (document != null && document.IsModified)
      {
        var io = new GH_DocumentIO(document);
        
        bool success = document.IsFilePathDefined ? io.Save() : io.SaveAs();

        if (success)
          io.Document.DestroyAutoSaveFiles();
      }
    }

    #region marshalling options
    /// <summary>
    /// Gets or sets the flag for rhino types marshalling in inputs.
    /// </summary>
    public bool MarshInputs 
    { 
      // Each marshalling setter stores the value even with no script, so a script attached later
      // can take it, and always signals a change.
      get => m_marshInputs; 
      set
      {
        m_marshInputs = value;
        if (Context.HasScript)
          Context.Script.MarshInputs = value;

        Context.OnScriptObjectChanged();
      }
    }

    /// <summary>
    /// Gets or sets the flag for rhino types marshalling in outout.
    /// </summary>
    public bool MarshOutputs
    {
      get => m_marshOutputs;
      set
      {
        m_marshOutputs = value;
        if (Context.HasScript)
          Context.Script.MarshOutputs = value;

        Context.OnScriptObjectChanged();
      }
    }

    /// <summary>
    /// Gets or sets the flag for unit conversions when marshalling Rhino Guids.
    /// </summary>
    public bool MarshGuids
    {
      get => m_marshGuids;
      set
      {
        m_marshGuids = value;

        if (Context.HasScript)
          Context.Script.MarshGuids = value;

        Context.OnScriptObjectChanged();
      }
    }
    #endregion

    #region parameter handling
    /// <summary>
    /// Register the input parameters for this component.
    /// </summary>
    /// <param name="pm">The parameter manager of this component.</param>
    protected override void RegisterInputParams(GH_InputParamManager pm)
    {
      // A new component starts with two variable inputs; pm.ParamCount gives each its index.
      pm.AddParameter(CreateParameter(GH_ParameterSide.Input, pm.ParamCount));
      pm.AddParameter(CreateParameter(GH_ParameterSide.Input, pm.ParamCount));
    }

    /// <summary>
    /// Register the output parameters for this component.
    /// </summary>
    /// <param name="pm">The parameter manager of this component.</param>
    protected override void RegisterOutputParams(GH_OutputParamManager pm)
    {
      pm.RegisterParam(CreateParameter(GH_ParameterSide.Output, pm.ParamCount));
      // Set after the first output is registered. The same first output is a script variable
      // param, not the Param_String that ResetSpecialParams looks for.
      UsingStandardOutputParam = true;
    }

    #region IGH_VariableParameterComponent implementation
    /// <summary>
    /// Determines whether the component allows insertion of a parameter on the given side at the given index.
    /// </summary>
    /// <param name="side">Side where the user inserted a parameter.</param>
    /// <param name="index">Parameter index where the user inserted a parameter.</param>
    /// <returns>True to allow insertion, False to block insertion.</returns>
    public bool CanInsertParameter(GH_ParameterSide side, int index)
    {
      switch (side)
      {
        case GH_ParameterSide.Input:
          // Counts the leading special inputs minus one, so insertion is blocked at or before
          // them. Example: script and library inputs both shown gives 1, so only index 2 and later
          // are allowed; neither shown gives -1, allowing index 0.
          int scriptParamCount = UsingScriptInputParam ? 0 : -1;
          scriptParamCount = UsingLibraryInputParam ? ++scriptParamCount : scriptParamCount;
          return index > scriptParamCount;
        case GH_ParameterSide.Output:
          // Counts the leading special outputs minus one, so insertion is blocked at or before
          // them.
          int outScriptParamCount = UsingScriptOutputParam ? 0 : -1;
          outScriptParamCount = UsingStandardOutputParam ? ++outScriptParamCount : outScriptParamCount;
          return index > outScriptParamCount;
      }

      return false;
    }

    /// <summary>
    /// Determines whether the component allows removal of a parameter on the given side at the given index.
    /// </summary>
    /// <param name="side">Side where the user removed a parameter.</param>
    /// <param name="index">Parameter index where the user removed a parameter.</param>
    /// <returns>True to allow removal, False to block removal.</returns>
    public bool CanRemoveParameter(GH_ParameterSide side, int index)
    {
      return true;
    }

    /// <summary>
    /// Creates a parameter for insertion in the given side and parameter index.
    /// </summary>
    /// <param name="side">Side where the user inserted a parameter.</param>
    /// <param name="index">Parameter index where the user inserted a parameter.</param>
    /// <returns>A new IGH_Param instance to insert, or null if no parameter can be inserted.</returns>
    public IGH_Param CreateParameter(GH_ParameterSide side, int index)
    {
      switch (side)
      {
        case GH_ParameterSide.Input:
          // Inputs are optional so the script runs even when an input has no data. Nicknames come
          // from the given letters, skipping ones already in use.
          return new ScriptVariableParam(
            GH_ComponentParamServer.InventUniqueNickname("xyzuvwst", Params.Input)
            ) { Optional = true };
        case GH_ParameterSide.Output:
          return new ScriptVariableParam(
            GH_ComponentParamServer.InventUniqueNickname("abcdefghijklmn", Params.Output)
            );
      }

      return null;
    }

    /// <summary>
    /// Destroys a parameter on a given side and index.
    /// </summary>
    /// <param name="side">Side where the user removed a parameter.</param>
    /// <param name="index">Parameter index where the user removed a parameter.</param>
    /// <returns>True on success or false on failure (false cancels the removal).</returns>
    public bool DestroyParameter(GH_ParameterSide side, int index)
    {
      // Special parameters are never really destroyed here: each branch clears its flag, records
      // undo and returns false, which cancels the removal. The flag change itself reshapes the
      // parameter list. Returning true lets ordinary variable parameters be removed.
      switch (side)
      {
        case GH_ParameterSide.Input: // if any script or lib input parameter could be destroyed
          switch (index)
          {
            case 0: // it's the first input parameter (index 0)
              if (UsingScriptInputParam)
              {
                // destroy the script language input parameter
                RecordParameterUndoEvent("Toggle Script Param", ParamUndoAction.Param.ScriptParam);
                UsingScriptInputParam = false;
                ExpireSolution(true);
                return false;
              }
              else if (UsingLibraryInputParam)
              {
                // destroy the script library input parameter
                RecordParameterUndoEvent("Toggle Library Param", ParamUndoAction.Param.LibraryParam);
                UsingLibraryInputParam = false;
                ExpireSolution(true);
                return false;
              }
              break;
            // Index 1 is the library input only when both the script and library inputs are shown;
            // otherwise index 1 is a variable parameter and falls through to true.
            case 1: // it's the second input parameter (index 1)
              if (UsingScriptInputParam && UsingLibraryInputParam)
              {
                // destroy the library input parameter
                RecordParameterUndoEvent("Toggle Library Param", ParamUndoAction.Param.LibraryParam);
                UsingLibraryInputParam = false;
                ExpireSolution(true);
                return false;
              }
              break;
          }
          break;
        case GH_ParameterSide.Output:
          switch (index)
          {
            case 0: // it's the first output parameter
              if (UsingScriptOutputParam)
              {
                RecordParameterUndoEvent("Toggle Script Output Param", ParamUndoAction.Param.ScriptOutputParam);
                UsingScriptOutputParam = false;
                ExpireSolution(true);
                return false;
              }
              else if (UsingStandardOutputParam)
              {
                RecordParameterUndoEvent("Toggle Output Param", ParamUndoAction.Param.StandardOutputParam);
                UsingStandardOutputParam = false;
                ExpireSolution(true);
                return false;
              }
              break;
            // Index 1 is the standard output only when the script output occupies index 0.
            case 1: // it's the second output parameter
              if (UsingScriptOutputParam && UsingStandardOutputParam)
              {
                RecordParameterUndoEvent("Toggle Output Param", ParamUndoAction.Param.StandardOutputParam);
                UsingStandardOutputParam = false;
                ExpireSolution(true);
                return false;
              }
              break;
          }
          break;
      }
      return true;
    }
    #endregion

    /// <summary>
    /// Handles input parameter maintenance such as destroying or setting nested Indexers.
    /// </summary>
    public void VariableParameterMaintenance()
    {
      // Every variable input gets tree access and type hints, including ones restored from file.
      foreach (var param in Params.Input.OfType<ScriptVariableParam>())
      {
        param.AllowTreeAccess = true;
        param.ShowHints = true;
      }

      // With an external script input the language is unknown, so converters for any language are
      // used.
      if (UsingScriptInputParam)
      {
        UpdateParamConverters(LanguageSpec.Any);
      }
      else if (Context?.Script?.LanguageSpec is LanguageSpec spec)
      {
        Context.OnScriptObjectChanged();
        UpdateParamConverters(spec);
      }

      ResetSpecialParams();
    }

    /// <summary>
    /// Re-derives the four special-parameter flags from the actual parameter types, so they stay
    /// true to the layout after undo, load or user edits. Script input must sit at index 0, library
    /// input right after it (or at 0 without a script param); the same holds for script and
    /// standard outputs. Assigns the fields directly, bypassing the property setters.
    /// </summary>
    private void ResetSpecialParams()
    {
      // check for Script language in the first input
      m_useScriptInputParam = Params.Input.ElementAtOrDefault(0) is TScriptParam;
      // check for library input parameter to the second input
      m_useLibraryInputParam = Params.Input.ElementAtOrDefault(m_useScriptInputParam ? 1 : 0) is TLibraryParam;

      // check for Script/Macro language to the first output
      m_useScriptOutputParam = Params.Output.ElementAtOrDefault(0) is TScriptParam;
      // check for print/echo output after the script output param
      m_useStandardOutputParam = Params.Output.ElementAtOrDefault(m_useScriptOutputParam ? 1 : 0) is Param_String;
    }

    /// <summary>
    /// Keeps the principal index pointing at the same variable parameter after a special input is
    /// added (shift up by one) or removed (shift down). If none was principal when a special input
    /// is added, the first variable input becomes principal unless it cannot be.
    /// </summary>
    void UpdatePrincipalInputParam(bool usingScriptOrLibraryInput, int prevFirstInputIndex)
    {
      // ScriptVariableParam instances need to be updated on the primary variable input parameter (if any).
      if (usingScriptOrLibraryInput)
      {
        if (PrincipalParameterIndex >= 0)
        {
          PrincipalParameterIndex++;
        }
        else if (Params.Input.ElementAtOrDefault(GetFirstInputIndex()) is ScriptVariableParam vitem &&
            vitem.IsPrincipal != GH_PrincipalState.CannotBePrincipal)
        {
          // No input parameter was marked as principal before, re-marking the first input param...
          vitem.SetPrincipal(true, false, false);
        }
      }
      else
      {
        // last input param was removed, unmark a previous input primary input param... 
        if (PrincipalParameterIndex == prevFirstInputIndex && GetFirstInputIndex() == 0)
        {
          PrincipalParameterIndex = -1;
        }
        else if (PrincipalParameterIndex >= 0)
        {
          PrincipalParameterIndex--;
          // Clamps to -1, the value meaning no principal parameter.
          if (PrincipalParameterIndex < 0)
            PrincipalParameterIndex = -1;
        }
      }
    }
    #endregion
  }
}
