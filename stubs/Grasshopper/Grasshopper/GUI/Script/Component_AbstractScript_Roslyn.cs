// Stand-in for the older node editor's SDK: the base of the script components that compile their
// script with Roslyn. The script's source comes from the subclass (CreateSourceForCompile, with the
// Tag* markers of its templates filled in); before a solution the source is compiled (CompileSource,
// emitted in memory) when it changed, and the script instance class in it (a GH_ScriptInstance) is made.
// Each solution step casts the inputs by their type hints and runs the instance's InvokeRunScript.
// Compile errors go to the component's messages and its first output ("out"), with the line in the
// script; an exception of the script becomes an error message. Double-clicking the component opens its
// editor window (GH_ScriptEditor).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using GH_IO.Serialization;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Microsoft.CodeAnalysis;
using Rhino;

namespace Grasshopper.GUI.Script
{
  public abstract class Component_AbstractScript_Roslyn : GH_Component
  {
    // Replaced by code in both the edit and the compile source.
    protected internal const string TagCustomUsingContent = "/*{CustomUsingContent}*/";
    protected internal const string TagRunScriptArguments = "/*{RunScriptArguments}*/";
    protected internal const string TagRunScriptContent = "/*{RunScriptContent}*/";
    protected internal const string TagAdditionalContent = "/*{AdditionalContent}*/";
    // Replaced by code in the compile source only.
    protected internal const string TagAssignInputs = "/*{AssignInputs}*/";
    protected internal const string TagDeclareOutputs = "/*{DeclareOutputs}*/";
    protected internal const string TagInvokeArguments = "/*{InvokeArguments}*/";
    protected internal const string TagAssignOutputs = "/*{AssignOutputs}*/";
    // Marker lines: kept in the edit source (around its editable blocks), removed from the compile source.
    protected internal const string TagCustomUsingStart = "//<Custom using>";
    protected internal const string TagCustomUsingEnd = "//</Custom using>";
    protected internal const string TagRunScriptStart = "//<RunScript>";
    protected internal const string TagRunScriptEnd = "//</RunScript>";
    protected internal const string TagAdditionalStart = "//<Custom additional code>";
    protected internal const string TagAdditionalEnd = "//</Custom additional code>";
    protected internal const string TagInvokeScriptStart = "//<InvokeScript>";
    protected internal const string TagInvokeScriptEnd = "//</InvokeScript>";

    static int s_compiled;

    protected Action<string> logger;
    ScriptSource m_script = new ScriptSource();
    string m_source;
    GH_ScriptInstance m_instance;
    readonly List<string> m_errors = new List<string>();

    protected Component_AbstractScript_Roslyn(string name, string nickname, string description)
      : base(name, nickname, description, "Maths", "Script")
    {
    }

    public ScriptSource ScriptSource
    {
      get => m_script;
      set => m_script = value ?? new ScriptSource();
    }

    /// <summary>Outputs before this index ("out") are not script variables.</summary>
    protected int FirstOutputIndex => 1;

    protected abstract List<IGH_TypeHint> AvailableTypeHints { get; }
    protected abstract GH_ScriptLanguage Language { get; }
    protected abstract string SourceCodeDialogTitle { get; }
    protected abstract string SourceCodeFileFilter { get; }
    protected abstract string SourceCodeProductName { get; }

    protected abstract Compilation CompileSource(string assemblyName, string source);
    protected abstract string CreateSourceForEdit(ScriptSource code);
    /// <summary>The compile source, with the character offsets of the using lines, the RunScript body
    /// and the additional code in it (-1 where the template has no such part).</summary>
    protected abstract Tuple<int, int, int, string> CreateSourceForCompile(ScriptSource script);

    internal GH_ScriptLanguage ScriptLanguage => Language;
    internal string SourceForEdit() => CreateSourceForEdit(m_script);

    /// <summary>The default assemblies and the script's referenced files that exist.</summary>
    protected IEnumerable<MetadataReference> GetReferences() =>
      GH_ScriptEditor.DefaultAssemblyLocations().Concat(m_script.References.Where(File.Exists)).Distinct()
        .Select(path => (MetadataReference)MetadataReference.CreateFromFile(path));

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddParameter(new Param_ScriptVariable(), "x", "x", "Script variable x", GH_ParamAccess.item);
      pManager.AddParameter(new Param_ScriptVariable(), "y", "y", "Script variable y", GH_ParamAccess.item);
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.AddTextParameter("out", "out", "Print, Reflect and Error streaming", GH_ParamAccess.list);
      pManager.AddGenericParameter("A", "A", "Output parameter A", GH_ParamAccess.item);
    }

    public override void CreateAttributes() => m_attributes = new ScriptAttributes(this);

    protected override void BeforeSolveInstance()
    {
      try
      {
        var source = CreateSourceForCompile(m_script);
        if (source.Item4 != m_source)
          Compile(source.Item4, source.Item2, source.Item3);
      }
      catch (Exception e)
      {
        m_source = null;
        m_instance = null;
        m_errors.Clear();
        m_errors.Add("The script's source could not be made: " + e.Message);
      }
      foreach (var error in m_errors)
        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, error);
      m_instance?.BeforeRunScript();
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
      if (m_instance is null)
      {
        DA.SetDataList(0, m_errors);
        return;
      }
      var inputs = new List<object>();
      for (int i = 0; i < Params.Input.Count; i++)
        inputs.Add(Input(DA, i));
      try
      {
        m_instance.InvokeRunScript(this, RhinoDoc.ActiveDoc, DA.Iteration, inputs, DA);
      }
      catch (Exception e)
      {
        var error = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, error.GetType().Name + ": " + error.Message);
      }
    }

    protected override void AfterSolveInstance() => m_instance?.AfterRunScript();

    void Compile(string source, int runScriptOffset, int additionalOffset)
    {
      m_source = source;
      m_instance = null;
      m_errors.Clear();
      var compilation = CompileSource("Script_" + InstanceGuid.ToString("N") + "_" + ++s_compiled, source);
      using (var stream = new MemoryStream())
      {
        var result = compilation.Emit(stream);
        if (!result.Success)
        {
          foreach (var diagnostic in result.Diagnostics.Where(d => d.Severity == DiagnosticSeverity.Error))
            m_errors.Add(Describe(diagnostic, source, runScriptOffset, additionalOffset));
          return;
        }
        var type = Assembly.Load(stream.ToArray()).GetTypes().FirstOrDefault(t => typeof(GH_ScriptInstance).IsAssignableFrom(t) && !t.IsAbstract);
        if (type is null)
          m_errors.Add("The script has no script instance class.");
        else
          m_instance = (GH_ScriptInstance)Activator.CreateInstance(type);
      }
    }

    /// <summary>"Error (CS0103): message (line n)", n counted in the RunScript body or the additional
    /// code where the error lies in them, else in the whole source.</summary>
    static string Describe(Diagnostic diagnostic, string source, int runScriptOffset, int additionalOffset)
    {
      var text = $"Error ({diagnostic.Id}): {diagnostic.GetMessage()}";
      if (!diagnostic.Location.IsInSource)
        return text;
      var line = diagnostic.Location.GetLineSpan().StartLinePosition.Line;
      int LineOf(int offset) => offset < 0 ? -1 : source.Substring(0, Math.Min(offset, source.Length)).Count(c => c == '\n');
      var runScript = LineOf(runScriptOffset);
      var additional = LineOf(additionalOffset);
      if (additional >= 0 && line >= additional)
        return text + $" (line {line - additional + 1} of the additional code)";
      if (runScript >= 0 && line >= runScript)
        return text + $" (line {line - runScript + 1})";
      return text + $" (line {line + 1} of the source)";
    }

    object Input(IGH_DataAccess DA, int index)
    {
      var hint = (Params.Input[index] as Param_ScriptVariable)?.TypeHint;
      switch (Params.Input[index].Access)
      {
        case GH_ParamAccess.item:
          IGH_Goo goo = null;
          return DA.GetData(index, ref goo) ? Cast(hint, goo) : null;
        case GH_ParamAccess.list:
          var list = new List<IGH_Goo>();
          DA.GetDataList(index, list);
          return list.Select(item => Cast(hint, item)).ToList();
        default:
          AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Tree access is not supported: input " + Params.Input[index].NickName + " is null");
          return null;
      }
    }

    object Cast(IGH_TypeHint hint, IGH_Goo goo)
    {
      if (hint is null)
        return GH_Convert.Unwrap(goo);
      if (hint.Cast(goo, out var target))
        return target;
      AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Data conversion failed from {goo?.TypeName} to {hint.TypeName}");
      return null;
    }

    public override bool Write(GH_IWriter writer)
    {
      writer.SetBoolean("CustomUsing", m_script.CustomUsing);
      writer.SetString("UsingCode", m_script.UsingCode);
      writer.SetString("ScriptCode", m_script.ScriptCode);
      writer.SetString("AdditionalCode", m_script.AdditionalCode);
      writer.SetString("References", string.Join("\n", m_script.References));
      return base.Write(writer);
    }

    public override bool Read(GH_IReader reader)
    {
      var script = new ScriptSource();
      if (reader.ItemExists("CustomUsing")) script.CustomUsing = reader.GetBoolean("CustomUsing");
      if (reader.ItemExists("UsingCode")) script.UsingCode = reader.GetString("UsingCode");
      if (reader.ItemExists("ScriptCode")) script.ScriptCode = reader.GetString("ScriptCode");
      if (reader.ItemExists("AdditionalCode")) script.AdditionalCode = reader.GetString("AdditionalCode");
      if (reader.ItemExists("References")) script.References = reader.GetString("References").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).ToList();
      m_script = script;
      return base.Read(reader);
    }

    /// <summary>Opens the script in its editor window on a double click.</summary>
    sealed class ScriptAttributes : GH_ComponentAttributes
    {
      public ScriptAttributes(Component_AbstractScript_Roslyn owner) : base(owner) { }

      public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
      {
        new GH_ScriptEditor((Component_AbstractScript_Roslyn)Owner).Show(null);
        return GH_ObjectResponse.Handled;
      }
    }
  }
}
