/*
 * Builds the C# scripting component for Grasshopper on top of a Roslyn-based abstract script
 * component, and adds an upgrader that replaces the older C# script component with it. The user's
 * script becomes full C# source by filling tags in resource templates: generated using directives,
 * a parameter list derived from the component's inputs and outputs, the user's script and
 * additional code, and glue that reads inputs, declares outputs, invokes the script and writes
 * outputs back. Every block passes nick names through GH_Convert.ToVariableName and then
 * MungeParameterName, so the declarations, call arguments and assignments all name the same
 * identifiers. The filled source is parsed and wrapped in a Roslyn compilation against the base
 * references plus Microsoft.CSharp.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Reflection;
using GH_IO.Serialization;

using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.HTML;
using Grasshopper.GUI.Script;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Parameters.Hints;


using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Emit;
using GH_IO;

namespace ScriptComponents
{
  /// <summary>
  /// Supplies the C#-specific overrides of the Roslyn script component: type hints, source
  /// generation for editing and compiling, the compilation itself, and help and export text.
  /// </summary>
  public class Component_CSNET_Script : Component_AbstractScript_Roslyn
  {
    /// <summary>
    /// Starts true, so the component reports itself obsolete until ToggleObsolete(false) is called.
    /// </summary>
    private bool _obsolete = true;
    public override bool Obsolete
    {
      get { return _obsolete; }
    }

    public void ToggleObsolete(bool obsolete)
    {
      _obsolete = obsolete;
      // Preview is expired so the canvas redraws with the new obsolete state.
      ExpirePreview(true);
    }

    /// <summary>
    /// Hidden exposure keeps the component out of the toolbar panels; the upgrader below still
    /// creates it.
    /// </summary>
    public override GH_Exposure Exposure { get; } = GH_Exposure.hidden;

    public Component_CSNET_Script()
      : base("C# Script", "C#", "A C#.NET scriptable component")
    {
    }

    /// <summary>
    /// Type hints offered for input parameters, in menu order; GH_HintSeparator entries only divide
    /// groups. A new list is built on every read.
    /// </summary>
    protected override List<IGH_TypeHint> AvailableTypeHints
    {
      get
      {
        var list = new List<IGH_TypeHint>()
        {
            new GH_NullHint(),
            new GH_HintSeparator(),
            new GH_BooleanHint_CS(),
            new GH_IntegerHint_CS(),
            new GH_DoubleHint_CS(),
            new GH_ComplexHint(),
            new GH_StringHint_CS(),
            new GH_DateTimeHint(),
            new GH_ColorHint(),
            new GH_GuidHint(),
            new GH_HintSeparator(),
            new GH_Point3dHint(),
            new GH_Vector3dHint(),
            new GH_PlaneHint(),
            new GH_IntervalHint(),
            new GH_UVIntervalHint(),
            new GH_Rectangle3dHint(),
            new GH_BoxHint(),
            new GH_TransformHint(),
            new GH_HintSeparator(),
            new GH_LineHint(),
            new GH_CircleHint(),
            new GH_ArcHint(),
            new GH_PolylineHint(),
            new GH_CurveHint(),
            new GH_SurfaceHint(),
            new GH_ExtrusionHint(),
            new GH_BrepHint(),
            new GH_SubDHint(),
            new GH_MeshHint(),
            new GH_PointCloudHint(),
            new GH_GeometryBaseHint(),
            new GH_HintSeparator(),
            new GH_HatchHint(),
            new GH_TextDotHint(),
            new GH_TextEntityHint(),
            new GH_LeaderHint(),
            new GH_DimensionHint(),
            new GH_AnnotationBaseHint()
        };
        return list;
      }
    }

    /// <summary>
    /// Parses the whole generated source as one syntax tree and prepares a class-library
    /// compilation; nothing is emitted here, so errors surface only when the returned Compilation
    /// is emitted or its diagnostics are read.
    /// </summary>
    protected override Compilation CompileSource(string assemblyName, string source)
    {
      var tree = CSharpSyntaxTree.ParseText(source);
      var options = new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary);
      var references = GetCSharpReferences();
      return CSharpCompilation.Create(assemblyName, new[] { tree }, references, options);
    }

    /// <summary>
    /// Yields the base component's references first, then the assembly holding
    /// RuntimeBinderException (Microsoft.CSharp), which C# needs for code that uses dynamic.
    /// </summary>
    private IEnumerable<MetadataReference> GetCSharpReferences()
    {
      foreach (var r in GetReferences())
        yield return r;

      // Note. Always seem to need to add this reference explicitly.
      yield return MetadataReference.CreateFromFile(typeof(Microsoft.CSharp.RuntimeBinder.RuntimeBinderException).Assembly.Location);
    }

    /// <summary>
    /// Fills the edit template with the imports, the RunScript parameter list, the user's script
    /// and the additional code; other tags stay as the template has them. A null argument throws
    /// before any replacement.
    /// </summary>
    protected override string CreateSourceForEdit(ScriptSource code)
    {
      if (code == null)
        throw new ArgumentNullException("code");

      string source = Resources.CS_Edit_Template;
      source = source.Replace(TagCustomUsingContent, CodeBlock_Imports(code));
      source = source.Replace(TagRunScriptArguments, CodeBlock_Parameters());
      source = source.Replace(TagRunScriptContent, code.ScriptCode);
      source = source.Replace(TagAdditionalContent, code.AdditionalCode);

      if (this.logger != null) this.logger("sourceForEdit: " + Environment.NewLine + source);
      return source;
    }

    /// <summary>
    /// Builds the source that is compiled and returns three character offsets plus the source. The
    /// offsets come from IndexOf, so each is -1 if its tag is missing. They are the imports
    /// position in the raw template, the script body position after imports and parameters are
    /// filled, and the additional code position after the script is inserted. Each offset is taken
    /// after the replacements that precede it, so moving a Replace ahead of an IndexOf shifts that
    /// offset.
    /// </summary>
    protected override Tuple<int, int, int, string> CreateSourceForCompile(ScriptSource script)
    {

      if (script == null)
        throw new ArgumentNullException("script");

      string source = Resources.CS_Script_Template;
      int importLine = source.IndexOf(TagCustomUsingContent);
      source = source.Replace(TagCustomUsingContent, CodeBlock_Imports(script));
      source = source.Replace(TagRunScriptArguments, CodeBlock_Parameters());
      // Start and end marker tags are only stripped; they carry no content in the compiled form.
      source = source.Replace(TagRunScriptStart, string.Empty);
      int runScriptLine = source.IndexOf(TagRunScriptContent);
      source = source.Replace(TagRunScriptContent, script.ScriptCode);
      source = source.Replace(TagRunScriptEnd, string.Empty);
      source = source.Replace(TagAdditionalStart, string.Empty);
      int additionalLine = source.IndexOf(TagAdditionalContent);
      source = source.Replace(TagAdditionalContent, script.AdditionalCode);
      // These glue blocks are generated from the current Params, so the inputs, outputs, call
      // arguments and output assignments stay in step with the signature inserted above.
      source = source.Replace(TagAssignInputs, CodeBlock_InputParameterAssignment());
      source = source.Replace(TagDeclareOutputs, CodeBlock_OutputParameterDeclarations());
      source = source.Replace(TagInvokeArguments, CodeBlock_ParameterSignature());
      source = source.Replace(TagAssignOutputs, CodeBlock_ParameterAssignment());
      source = source.Replace(TagAdditionalEnd, string.Empty);
      source = source.Replace(TagInvokeScriptStart, string.Empty);
      source = source.Replace(TagInvokeScriptEnd, string.Empty);

      if (this.logger != null) this.logger("sourceForCompile: " + Environment.NewLine + source);
      return Tuple.Create<int, int, int, string>(importLine, runScriptLine, additionalLine, source);
    }

    /// <summary>
    /// Returns the user's own using block verbatim when CustomUsing is set. Otherwise it returns a
    /// fixed set of namespaces, plus one using line for each namespace found in each referenced
    /// assembly.
    /// </summary>
    private string CodeBlock_Imports(ScriptSource script)
    {
      if (script == null)
        throw new ArgumentNullException("script");

      if (script.CustomUsing)
        return script.UsingCode;

      var sb = new StringBuilder();
      
      sb.AppendLine("using System.IO;");
      sb.AppendLine("using System.Linq;");
      sb.AppendLine("using System.Data;");
      sb.AppendLine("using System.Drawing;");
      sb.AppendLine("using System.Reflection;");
      sb.AppendLine("using System.Windows.Forms;");
      sb.AppendLine("using System.Xml;");
      sb.AppendLine("using System.Xml.Linq;");
      sb.AppendLine("using System.Runtime.InteropServices;");
      sb.AppendLine();
      sb.AppendLine("using Rhino.DocObjects;");
      sb.AppendLine("using Rhino.Collections;");
      sb.AppendLine("using GH_IO;");
      // Append, not AppendLine: with no references the block ends without a trailing newline;
      // otherwise the newline is added below, before the reference namespaces.
      sb.Append("using GH_IO.Serialization;");
      
      if (script.References == null)
        return sb.ToString();

      if (script.References.Count == 0)
        return sb.ToString();

      sb.AppendLine();
      // Problems with a reference become comment lines in the generated source instead of
      // exceptions, so one bad path does not stop code generation.
      foreach (var binary in script.References)
      {
        if (File.Exists(binary))
        {
          try
          {
            // LoadFrom loads the assembly into the running process just to read its namespaces.
            var ass = Assembly.LoadFrom(binary);
            var ns = GH_ScriptComponentUtilities.FindAllNameSpaces(ass);
            if ((ns == null) || (ns.Count == 0))
              sb.AppendLine(string.Format("//No namespaces could be found for '{0}'", binary));
            else
              foreach (var n in ns)
              {
                // Empty names are skipped since they would produce the line 'using ;'.
                if (string.IsNullOrEmpty(n))
                  continue;

                sb.AppendLine(string.Format("using {0};", n));
              }
          }
          catch (Exception ex)
          {
            sb.AppendLine(string.Format("//Import failed for '{0}': {1}", binary, ex.Message));
          }
        }
        else
        {
          sb.AppendLine(string.Format("//Import failed for '{0}'. File not found.", binary));
        }
      }
      sb.AppendLine();
      
      return sb.ToString();
    }

    /// <summary>
    /// Joins input declarations and output ref declarations with a comma, leaving out whichever
    /// side is empty. Example: inputs x (item, double hint) and y (list, no hint) with one output A
    /// give 'double x, List&lt;object&gt; y, ref object A'.
    /// </summary>
    private string CodeBlock_Parameters()
    {
      var rc1 = CodeBlock_InputParameters();
      var rc2 = CodeBlock_OutputParameters();

      if (string.IsNullOrEmpty(rc1) && string.IsNullOrEmpty(rc2))
        return string.Empty;
      if (string.IsNullOrEmpty(rc1))
        return rc2;
      if (string.IsNullOrEmpty(rc2))
        return rc1;
      return rc1 + ", " + rc2;
    }

    /// <summary>
    /// Declares each input by its access: item as the hint's type name, list as List&lt;T&gt;, tree
    /// as DataTree&lt;T&gt;. The type is object when there is no hint or the hint names no type.
    /// </summary>
    private string CodeBlock_InputParameters()
    {
      List<string> decl = new List<string>();
      var args = string.Empty;
      if (Params.Input.Count == 0)
        return args;

      for (int i = 0; i <= Params.Input.Count - 1; i++)
      {
        // The cast assumes every input is a Param_ScriptVariable; any other parameter type throws
        // InvalidCastException.
        Param_ScriptVariable param = (Param_ScriptVariable)Params.Input[i];
        string typeName = "object";
        if (param.TypeHint != null)
          typeName = param.TypeHint.TypeName;
        if (string.IsNullOrEmpty(typeName))
          typeName = "object";

        string item = string.Empty;
        string name = GH_Convert.ToVariableName(param.NickName);
        name = MungeParameterName(name);
        switch (param.Access)
        {
          case GH_ParamAccess.item:
            item = string.Format("{1} {0}", name, typeName);
            break;
          case GH_ParamAccess.list:
            item = string.Format("List<{1}> {0}", name, typeName);
            break;
          case GH_ParamAccess.tree:
            item = string.Format("DataTree<{1}> {0}", name, typeName);
            break;
        }
        decl.Add(item);
      }
      if (decl.Count == 0)
        args = decl[0];
      else
        args = string.Join(", ", decl.ToArray());

      return args;
    }

    /// <summary>
    /// Outputs before FirstOutputIndex are skipped. Each remaining output is passed as 'ref
    /// object', because output parameters carry no type hint.
    /// </summary>
    private string CodeBlock_OutputParameters()
    {
      List<string> decl = new List<string>();
      var args = string.Empty;
      if (Params.Output.Count == FirstOutputIndex)
        return args;

      for (int i = FirstOutputIndex; i <= Params.Output.Count - 1; i++)
      {
        string name = GH_Convert.ToVariableName(Params.Output[i].NickName);
        name = MungeParameterName(name);
        decl.Add(string.Format("ref object {0}", name));
      }
      if (decl.Count == 0)
        args = string.Empty;
      else
        args = string.Join(", ", decl.ToArray());

      return args;
    }

    /// <summary>
    /// Expands one input template per parameter, chosen by its access, replacing the name, type and
    /// input index placeholders; for example, a second input named y gets index 1.
    /// </summary>
    private string CodeBlock_InputParameterAssignment()
    {
      StringBuilder str = new StringBuilder();
      for (int i = 0; i <= Params.Input.Count - 1; i++)
      {
        Param_ScriptVariable param = (Param_ScriptVariable)Params.Input[i];
        string name = GH_Convert.ToVariableName(param.NickName);
        name = MungeParameterName(name);
        IGH_TypeHint hint = param.TypeHint;
        string typeName = "object";
        if (hint != null)
          typeName = hint.TypeName;

        string item = string.Empty;
        switch (param.Access)
        {
          case GH_ParamAccess.item:
            item = Resources.CS_InputParamItem_Template;
            break;
          case GH_ParamAccess.list:
            item = Resources.CS_InputParamList_Template;
            break;
          case GH_ParamAccess.tree:
            item = Resources.CS_InputParamTree_Template;
            break;
          // An unexpected access value aborts the whole block, not just that parameter, and
          // returns an empty string.
          default:
            Tracing.Assert(new Guid(0x8010b35a, 0x3f61, 0x40ca, 0xbb, 10, 0x81, 0x53, 0x69, 0x2f, 0xc7, 0x8d), "Invalid Parameter Access flag. Source code generation failed.");
            return string.Empty;
        }
        item = item.Replace("{7F0A2DDA-D43D}", name);
        item = item.Replace("{C62D29C7-F213}", typeName);
        item = item.Replace("{C9474A41-931A}", i.ToString());
        str.Append(item + Environment.NewLine);
      }
      return str.ToString();
    }

    /// <summary>
    /// Declares a null-initialised object local for each script output so it can be passed by ref
    /// into the script call.
    /// </summary>
    private string CodeBlock_OutputParameterDeclarations()
    {
      StringBuilder str = new StringBuilder();
      for (int i = FirstOutputIndex; i <= Params.Output.Count - 1; i++)
      {
        string name = GH_Convert.ToVariableName(Params.Output[i].NickName);
        name = MungeParameterName(name);
        str.AppendLine(string.Format("  object {0} = null;", name));
      }
      return str.ToString();
    }

    /// <summary>
    /// Builds the argument list for invoking the script: inputs by name, then outputs as 'ref
    /// name', in the same order CodeBlock_Parameters declares them, e.g. 'x, y, ref A'.
    /// </summary>
    private string CodeBlock_ParameterSignature()
    {
      List<string> decl = new List<string>();
      for (int i = 0; i <= Params.Input.Count - 1; i++)
      {
        string name = GH_Convert.ToVariableName(Params.Input[i].NickName);
        name = MungeParameterName(name);
        decl.Add(name);
      }
      for (int i = FirstOutputIndex; i <= Params.Output.Count - 1; i++)
      {
        string name = GH_Convert.ToVariableName(Params.Output[i].NickName);
        name = MungeParameterName(name);
        decl.Add("ref " + name);
      }
      return string.Join(", ", decl.ToArray());
    }

    /// <summary>
    /// Expands the output template once per script output with its name and its index in
    /// Params.Output, which counts from FirstOutputIndex rather than zero.
    /// </summary>
    private string CodeBlock_ParameterAssignment()
    {
      StringBuilder str = new StringBuilder();
      for (int i = FirstOutputIndex; i <= Params.Output.Count - 1; i++)
      {
        string name = GH_Convert.ToVariableName(Params.Output[i].NickName);
        name = MungeParameterName(name);
        string item = Resources.CS_OutputParam_Template;
        item = item.Replace("{7F0A2DDA-D43D}", name);
        item = item.Replace("{C9474A41-931A}", i.ToString());
        str.Append(item);
      }
      return str.ToString();
    }

    /// <summary>
    /// Keyword lookup keyed by upper-case form, filled on the first call to MungeParameterName and
    /// shared by all instances.
    /// </summary>
    static SortedDictionary<string, string> _keywords;
    public static string MungeParameterName(string name)
    {
      if (_keywords == null)
      {
        _keywords = new SortedDictionary<string, string>();
        // Splitting on the newline characters with RemoveEmptyEntries drops the blank entries left
        // between line-ending characters.
        string[] array = Resources.CS_LanguageKeywords.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
        foreach (string keyword in array)
          _keywords.Add(keyword.ToUpperInvariant(), keyword);
      }

      if (_keywords.ContainsKey(name.ToUpperInvariant()))
        return string.Format("@{0}", name);
      return name;
    }

    protected override System.Drawing.Bitmap Icon
    {
      get
      {
        return Resources.CS_24x24;
      }
    }

    public override Guid ComponentGuid
    {
      // Saved documents and Upgrader_CS.UpgradeTo identify the component by this id, so it must
      // not change.
      get { return new Guid("{A9A8EBD2-FFF5-4c44-A8F5-739736D129BA}"); }
    }

    /// <summary>
    /// Help page shown for the component; its text is fixed and does not reflect the current
    /// parameters.
    /// </summary>
    protected internal override string HtmlHelp_Source()
    {
      GH_HtmlFormatter html = new GH_HtmlFormatter();
      html.Title = "C# Scripting";
      html.Description = "This component attempts to compile and run user specified C# code. By default, the component contains no code. You can supply code by double-clicking the component or by picking the \"Edit…\" menu item. <BR><BR>Any errors that occur during compilation are sent to the 'out' output parameter and the component menu. <BR><BR> By default, there are two input parameters {x,y} and one output parameter {A}, all of which are of type <a href=\"http://msdn.microsoft.com/en-us/library/system.object.aspx\" target=\"_blank\">System.Object</a>. Input and output parameters can be added, deleted and renamed through the component menu.";
      html.ContactURI = "https://forum.example/";
      html.AddRemark("If you are certain that a specific input parameter always provides data of the same type (say, int or OnCircle), then you can specify a type-hint for that parameter. Type-hints improve type-fidelity and runtime performance by removing some late-binding issues. C# is fairly picky about type safety, so chances are you'll have to supply type-hints in order for your script to compile. <BR> Output parameters do not support type-hints at this point in spacetime.", GH_HtmlFormatterPalette.Main, GH_HtmlFormatterPalette.Relative);
      html.AddRemark("You can use the Print() functions to echo strings to the 'out' parameter. Print works similar to <a href=\"http://msdn.microsoft.com/en-us/library/system.string.format.aspx\" target=\"_blank\">System.String.Format()</a>.", GH_HtmlFormatterPalette.Main, GH_HtmlFormatterPalette.Relative);
      html.AddRemark("You can use the Reflect() functions to gain information regarding classes and methods. For example, if you wish to get more information about the data that is available through the input parameter 'x', write: <BR><BR> Reflect(x); <BR><BR> A string with type method information will be written to the 'out' parameter. Overloaded methods will appear only once in this list. <BR><BR> If you want additional information about a specific method, then use: <BR><BR> Reflect(x, \"MethodName\"); <BR><BR> Which does provide information for all overloads.", GH_HtmlFormatterPalette.Main, GH_HtmlFormatterPalette.Relative);
      html.AddRemark("Inside your code you can use the 'app' field which references the currently active MRhinoApp instance.", GH_HtmlFormatterPalette.Main, GH_HtmlFormatterPalette.Relative);
      html.AddRemark("Inside your code you can use the 'doc' field which references the currently active MRhinoDoc instance.", GH_HtmlFormatterPalette.Main, GH_HtmlFormatterPalette.Relative);
      html.AddRemark("Since your custom code ends up inside a method of a class definition, you cannot define additional custom classes or methods. If you want more information about how the compiled source code looks, you can export the code via the component menu.", GH_HtmlFormatterPalette.Main, GH_HtmlFormatterPalette.Relative);
      html.AddRemark("All C# user code is placed inside a dynamically generated class template which is then compiled into an assembly using the <a href=\"http://en.wikipedia.org/wiki/Common_Language_Runtime\" target=\"_blank\">CLR</a> compiler that ships with the DotNET framework. This assembly exists purely in the memory of the computer and will not be unloaded until Rhino exits.", GH_HtmlFormatterPalette.Main, GH_HtmlFormatterPalette.Relative);
      return html.HtmlFormat();
    }

    protected override GH_ScriptLanguage Language
    {
      get { return GH_ScriptLanguage.CSharp; }
    }

    protected override string SourceCodeDialogTitle
    {
      get { return "C# Source code output"; }
    }

    protected override string SourceCodeFileFilter
    {
      get { return "C# code (*.cs)|*.cs"; }
    }

    protected override string SourceCodeProductName
    {
      get { return "C#"; }
    }
  }

  /// <summary>
  /// Upgrade rule that replaces a Component_CSNET_Script_OBSOLETE in a document with a new
  /// Component_CSNET_Script carrying a duplicate of its script source.
  /// </summary>
  public class Upgrader_CS : IGH_UpgradeObject
  {
    public DateTime Version
    {
      get { return new DateTime(2011, 11, 30, 21, 00, 00); }
    }
    public Guid UpgradeFrom
    {
      get { return new Guid(0xF5E3456B, 0xDCFC, 0x4faa, 0xAC, 0x4E, 0x78, 0x04, 0xCB, 0x75, 0xEE, 0x6D); }
    }
    /// <summary>
    /// Matches the ComponentGuid of Component_CSNET_Script, the type Upgrade creates.
    /// </summary>
    public Guid UpgradeTo
    {
      get { return new Guid(0xA9A8EBD2, 0xFFF5, 0x4c44, 0xA8, 0xF5, 0x73, 0x97, 0x36, 0xD1, 0x29, 0xBA); }
    }
    /// <summary>
    /// Returns null when the target is not the old component or the swap fails; otherwise returns
    /// the new object that took its place.
    /// </summary>
    public IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
    {
      Component_CSNET_Script_OBSOLETE old = target as Component_CSNET_Script_OBSOLETE;
      if (old == null)
        return null;

      var obj = new Component_CSNET_Script();
      obj.ScriptSource = old.m_script.Duplicate();

      // SwapComponents puts the new component in the old one's place in the document; only when it
      // succeeds is the new object returned.
      if (GH_UpgradeUtil.SwapComponents(old, obj))
        return obj;
      return null;
    }
  }
}
