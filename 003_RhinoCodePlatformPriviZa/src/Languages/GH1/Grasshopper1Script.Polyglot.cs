using System.Collections;
using System.Numerics;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

using Eto.Drawing;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.Scripting;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

using GH_IO;
using GH_IO.Serialization;

using Rhino.Geometry;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Profiling;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code.Text;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Languages.PythonNet;
using Rhino.Runtime.Code.Languages.IronPython2;

using RhinoCodePlatform.GH;
using RhinoCodePlatform.GH1;
using RhinoCodePlatform.GH.Context;
using RhinoCodePlatform.PriviZa.Languages.GH1.Params;
using RhinoCodePlatform.PriviZa.Languages.GH1.Legacy;
using RhinoCodePlatform.PriviZa.Languages.GH1.Attributes;
using RhinoCodePlatform.PriviZa.Languages.GH1.RunGroups;
using RhinoCodePlatform.PriviZa.Languages.GH1.Converters;

namespace RhinoCodePlatform.PriviZa.Languages.GH1
{
  /// <summary>
  /// Complete implementation of a Grasshopper 1 Polyglot Scripting Component.
  /// </summary>
  public sealed partial class Grasshopper1Script : ScriptTemplate, IGrasshopper1Script
  {
    #region Initializers
    public static bool TryReadScript(IReader reader, out IGrasshopper1Script script)
    {
      script = null;
      try
      {
        var newScript = new Grasshopper1Script();
        newScript.Read(reader);
        script = newScript;
        return true;
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error deserializing {typeof(Grasshopper1Script)} | {ex}");
      }
      return false;
    }

    public static ScriptExposure ConvertToExposure(GH_Exposure exposure)
    {
      switch (exposure)
      {
        case GH_Exposure.primary: return ScriptExposure.Level1;
        case GH_Exposure.secondary: return ScriptExposure.Level2;
        case GH_Exposure.tertiary: return ScriptExposure.Level3;
        case GH_Exposure.quarternary:
        case GH_Exposure.quinary:
        case GH_Exposure.senary:
        case GH_Exposure.septenary:
        case GH_Exposure.octonary: return ScriptExposure.Level4;
        case GH_Exposure.hidden: return ScriptExposure.Legacy;
        case GH_Exposure.obscure: return ScriptExposure.Excluded;
      }
      return ScriptExposure.Level1;
    }

    public static GH_Exposure ConvertToGHExposure(ScriptExposure exposure)
    {
      switch (exposure)
      {
        case ScriptExposure.Level1: return GH_Exposure.primary;
        case ScriptExposure.Level2: return GH_Exposure.secondary;
        case ScriptExposure.Level3: return GH_Exposure.tertiary;
        case ScriptExposure.Level4: return GH_Exposure.quarternary;
        case ScriptExposure.Legacy: return GH_Exposure.hidden;
        case ScriptExposure.Excluded: return GH_Exposure.obscure;
      }
      return GH_Exposure.primary;
    }

    public override void Read(IReader reader)
    {
      base.Read(reader);
      // Python 3 instance scripts receive their inputs without marshalling. This is applied after
      // reading so that it overrides any stored setting.
      if (LanguageSpec.Python3.Matches(LanguageSpec) && GetInstanceInfo().HasInstance)
        MarshInputs = false;
    }

    protected override void ReadInputs(IReader reader, string name)
    {
      if (reader.TryReadArray<GH_ScriptParam>(name, out var inputs))
        SetInputsArray(inputs);
    }

    protected override void ReadOutputs(IReader reader, string name)
    {
      if (reader.TryReadArray<GH_ScriptParam>(name, out var outputs))
        SetOutputsArray(outputs);
    }

    #region Details
    private sealed class ScriptInstanceCache : CompileCache<object>
    {
      public ScriptInstanceCache(Code code, object instance, TargetFramework framework, BuildKind buildKind) : base(code, instance, framework, buildKind) { }
      public override bool IsValid(Code code, TargetFramework framework, BuildContext context)
      {
        // A null code never reuses the cache, because the instance is bound to a specific code
        // object.
        if (code == null)
          return false; // Grasshopper needs the code instance

        return base.IsValid(code, framework, context);
      }
      protected override void Dispose(bool disposing)
      {
        if (disposing)
        {
          // The cached instance is disposed through its own InvokeDispose before the base cache is
          // released.
          var obj = CachedObject;
          if (obj is not null)
            ((dynamic)obj).InvokeDispose();
        }
        base.Dispose(disposing);
      }
    }
    #endregion
    #endregion

    #region Constructors
    public Grasshopper1Script(LanguageIdentity langId) : base(langId) { }
    public Grasshopper1Script(Template template) : base(template) { }
    public Grasshopper1Script() { }
    public Grasshopper1Script(string text) : base(text) { }
    public Grasshopper1Script(Uri storageUri) : base(storageUri) { }
    public Grasshopper1Script(Rhino.Runtime.Code.Storage.IStorage storage) : base(storage) { }
    public Grasshopper1Script(Code code) : base(code) { }
    public Grasshopper1Script(IScriptComponent component)
    {
      this.Id = component.Id;
      this.LanguageSpec = component.LanguageSpec;
      this.Text = component.Text;
      this.Title = component.Name;
      this.Uri = component.Base;

      this.MarshInputs = component.MarshInputs;
      this.MarshOutputs = component.MarshOutputs;
      this.MarshGuids = component.MarshGuids;

      var inputs = component.Inputs.OfType<GH_ScriptParam>().ToArray();
      this.SetInputsArray(inputs);
      var outputs = component.Outputs.OfType<GH_ScriptParam>().ToArray();
      this.SetOutputsArray(outputs);
    }

    public Grasshopper1Script(Grasshopper1Script script) : base(script)
    {
    }
    #endregion

    #region Methods
    private static readonly GooConverter s_gooConverter = new GooConverter();

    /// <summary>
    /// python.keepScope keeps the Python scope between runs. The instance captured in TryBuild
    /// depends on this, because it lives in that scope.
    /// </summary>
    private RunContext _ctx = new RunContext(false, false) { SaveCode = false, Options = { ["python.keepScope"] = true } };
    private ScriptInstanceCache _cache;
    private ScriptInstanceInfo _instanceInfo = ScriptInstanceInfo.Empty;
    private ProxyDocument _proxy;
    private Grasshopper1RunGroup _runGroup;

    private void SetCache(ScriptInstanceCache cache)
    {
      // The previous cache, and the instance it holds, is disposed before it is replaced, so only
      // one instance is alive at a time.
      _cache?.Dispose();
      _cache = cache;
    }

    public void MaybeAdoptLanguageSpec(ScriptContext<Grasshopper1Script> context)
    {
      // Adopt the language of parent script, if we don't specify one...
      if (
        LanguageSpec.Any == LanguageSpec &&
        context.HasScript
      )
      {
        LanguageSpec = context.Script.LanguageSpec;
        MarshInputs = context.Script.MarshInputs;
        MarshOutputs = context.Script.MarshOutputs;
        MarshGuids = context.Script.MarshGuids;
      }
    }
    #endregion

    #region Properties
    public static LanguageSpec PythonSpec { get; } = new LanguageSpec("*.*.python");
    public static LanguageSpec PythonnetSpec { get; } = new LanguageSpec("*.pythonnet.python", "3");
    public static LanguageSpec CSharpSpec { get; } = new LanguageSpec("*.*.csharp");
    public static LanguageSpec VisualBasicSpec { get; } = new LanguageSpec("*.*.visualbasic");

    public static ScriptParam DocumentParam { get; } = new ScriptParam(DOCUMENT_PARAM_NAME, typeof(ProxyDocument), DOCUMENT_PARAM_NAME, string.Empty, ScriptParamAccess.Item, ScriptParamKind.Default, expands: true, isPreviewCapable: true) { AutoDeclare = true };
    public static ScriptParam EnvironParam { get; } = new ScriptParam(ENVIRON_PARAM_NAME, typeof(ProxyScriptEnv), ENVIRON_PARAM_NAME, string.Empty, ScriptParamAccess.Item, ScriptParamKind.Default, expands: true, isPreviewCapable: true) { AutoDeclare = true };

    string ICode.Description => base.Description;

    #region Script Templates
    internal static readonly Rhino.Runtime.Code.Execution.SourceCode PYScriptInstance = new Rhino.Runtime.Code.Execution.SourceCode(Rhino.Runtime.Code.Languages.LanguageSpec.Python, "Script Instance", @"""""""Grasshopper Script Instance""""""
import System
import Rhino
import Grasshopper

import rhinoscriptsyntax as rs
import math

class MyComponent(Grasshopper.Kernel.GH_ScriptInstance):
    def RunScript(self, x, y):
        return x + y
");

    internal static readonly Rhino.Runtime.Code.Execution.SourceCode PY3Script = new Rhino.Runtime.Code.Execution.SourceCode(Rhino.Runtime.Code.Languages.LanguageSpec.Python3, "Script", @"""""""Grasshopper Script""""""
a = ""Hello Python 3 in Grasshopper!""
print(a)
");

    internal static readonly Rhino.Runtime.Code.Execution.SourceCode PY3ScriptWithPackage = new Rhino.Runtime.Code.Execution.SourceCode(Rhino.Runtime.Code.Languages.LanguageSpec.Python3, "Script (With Numpy)", @"""""""Grasshopper Script (With Numpy)""""""
# requirements: numpy

import numpy as np

# numpy array with random values
a = np.random.rand(7)

print(a)
");

    internal static readonly Rhino.Runtime.Code.Execution.SourceCode PY3ScriptInstance = new Rhino.Runtime.Code.Execution.SourceCode(Rhino.Runtime.Code.Languages.LanguageSpec.Python3, "Script Instance", PYScriptInstance.Text);

    internal static readonly Rhino.Runtime.Code.Execution.SourceCode PY3ScriptInstanceWithDraw = new Rhino.Runtime.Code.Execution.SourceCode(Rhino.Runtime.Code.Languages.LanguageSpec.Python3, "Script Instance (With Draw Methods)", @"""""""Grasshopper Script Instance (With Draw Methods)""""""
import System
import Rhino
import Grasshopper

import rhinoscriptsyntax as rs
import math

class MyComponent(Grasshopper.Kernel.GH_ScriptInstance):
    def RunScript(self, x, y):
        return x + y

    @property
    def ClippingBox(self):
        return Rhino.Geometry.BoundingBox.Empty

    def DrawViewportWires(self, args):
      pass

    def DrawViewportMeshes(self, args):
      pass
");

    internal static readonly Rhino.Runtime.Code.Execution.SourceCode PY2Script = new Rhino.Runtime.Code.Execution.SourceCode(Rhino.Runtime.Code.Languages.LanguageSpec.IronPython2, "Script", @"""""""Grasshopper Script""""""
a = ""Hello IronPython 2 in Grasshopper!""
print(a)
");

    internal static readonly Rhino.Runtime.Code.Execution.SourceCode PY2ScriptInstance = new Rhino.Runtime.Code.Execution.SourceCode(Rhino.Runtime.Code.Languages.LanguageSpec.IronPython2, "Script Instance", PYScriptInstance.Text);

    internal static readonly Rhino.Runtime.Code.Execution.SourceCode PY2ScriptInstanceWithDraw = new Rhino.Runtime.Code.Execution.SourceCode(Rhino.Runtime.Code.Languages.LanguageSpec.IronPython2, "Script Instance (With Draw Methods)", @"""""""Grasshopper Script Instance (With Draw Methods)""""""
import System
import Rhino
import Grasshopper

import rhinoscriptsyntax as rs
import math

class MyComponent(Grasshopper.Kernel.GH_ScriptInstance):
    def RunScript(self, x, y):
        return x + y

    @property
    def ClippingBox(self):
        return Rhino.Geometry.BoundingBox.Empty

    def DrawViewportWires(self, args):
      pass

    def DrawViewportMeshes(self, args):
      pass
");

    internal static readonly Rhino.Runtime.Code.Execution.SourceCode CSScript = new Rhino.Runtime.Code.Execution.SourceCode(Rhino.Runtime.Code.Languages.LanguageSpec.CSharp, "Script", @"// Grasshopper Script
using System;

a = ""Hello C# Scripting!"";

Console.WriteLine(a);
");

    internal static readonly Rhino.Runtime.Code.Execution.SourceCode CSScriptWithPackage = new Rhino.Runtime.Code.Execution.SourceCode(Rhino.Runtime.Code.Languages.LanguageSpec.CSharp, "Script (With Nuget Package)", @"// Grasshopper Script (With Nuget Package)
#r ""nuget: RestSharp, 106.11.7""

using System;
using System.Linq;
using System.Collections.Generic;
using Rhino;

using RestSharp;
using RestSharp.Authenticators;

var client = new RestClient(""https://httpbin.org"");
var request = new RestRequest(""get"", DataFormat.Json);
var response = client.Get(request);

Console.WriteLine(response.Content);

a = response.Content;
");

    internal static readonly Rhino.Runtime.Code.Execution.SourceCode CSScriptInstance = new Rhino.Runtime.Code.Execution.SourceCode(Rhino.Runtime.Code.Languages.LanguageSpec.CSharp, "Script Instance", @"// Grasshopper Script Instance
#region Usings
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

using Rhino;
using Rhino.Geometry;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
#endregion

public class Script_Instance : GH_ScriptInstance
{
    #region Notes
    /* 
      Members:
        RhinoDoc RhinoDocument
        GH_Document GrasshopperDocument
        IGH_Component Component
        int Iteration

      Methods (Virtual & overridable):
        Print(string text)
        Print(string format, params object[] args)
        Reflect(object obj)
        Reflect(object obj, string method_name)
    */
    #endregion

    private void RunScript(object x, object y, out object a)
    {
        // Write your logic here
        a = null;
    }
}
");

    internal static readonly Rhino.Runtime.Code.Execution.SourceCode CSScriptInstanceWithDraw = new Rhino.Runtime.Code.Execution.SourceCode(Rhino.Runtime.Code.Languages.LanguageSpec.CSharp, "Script Instance (With Draw Methods)", @"// Grasshopper Script Instance (With Draw Methods)
#region Usings
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

using Rhino;
using Rhino.Geometry;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
#endregion

public class Script_Instance : GH_ScriptInstance
{
    #region Notes
    /* 
      Fields:
        RhinoDoc RhinoDocument
        GH_Document GrasshopperDocument
        IGH_Component Component
        int Iteration

      Methods (Virtual & overridable):
        Print(string text)
        Print(string format, params object[] args)
        Reflect(object obj)
        Reflect(object obj, string method_name)
    */
    #endregion

    private void RunScript(object x, object y, out object a)
    {
        // Write your logic here
        a = null;
    }

    #region Before, After RunScript
    public override void BeforeRunScript()
    {
        // This will run BEFORE RunScript
    }

    public override void AfterRunScript()
    {
        // This will run AFTER RunScript
    }
    #endregion

    #region Display
    public override BoundingBox ClippingBox => BoundingBox.Empty;

    public override void DrawViewportMeshes(IGH_PreviewArgs args)
    {
        // Draw meshes
    }

    public override void DrawViewportWires(IGH_PreviewArgs args)
    {
        // Draw wires
    }
    #endregion
}
");

    internal static readonly Rhino.Runtime.Code.Execution.SourceCode VBScriptInstance = new Rhino.Runtime.Code.Execution.SourceCode(Rhino.Runtime.Code.Languages.LanguageSpec.VisualBasic, "Script Instance", @"' Grasshopper Script Instance
#region Imports
Option Strict Off
Option Explicit On

Imports System
Imports System.Collections
Imports System.Linq
Imports System.Collections.Generic

Imports Rhino
Imports Rhino.Geometry

Imports Grasshopper
Imports Grasshopper.Kernel
Imports Grasshopper.Kernel.Data
Imports Grasshopper.Kernel.Types
#endregion

Public Class Script_Instance
    Inherits GH_ScriptInstance

    #region Notes
    ''' Members:
    '''   Private Readonly RhinoDocument As RhinoDoc
    '''   Private Readonly GrasshopperDocument as GH_Document
    '''   Private Readonly Component As IGH_Component
    '''   Private Readonly Iteration As Integer
    '''
    ''' Methods:
    '''   Private Sub Print(ByVal text As String)
    '''   Private Sub Print(ByVal format As String, ByVal ParamArray args As Object())
    '''   Private Sub Reflect(ByVal obj As Object)
    '''   Private Sub Reflect(ByVal obj As Object, ByVal method_name As String)
    #endregion

    Private Sub RunScript(ByVal x As Object, ByVal y As Object, ByRef A As Object) 

    End Sub 
End Class
");

    internal static readonly Rhino.Runtime.Code.Execution.SourceCode VBScriptInstanceWithDraw = new Rhino.Runtime.Code.Execution.SourceCode(Rhino.Runtime.Code.Languages.LanguageSpec.VisualBasic, "Script Instance (Extended)", @"' Grasshopper Script Instance (Extended)
#region Imports
Option Strict Off
Option Explicit On

Imports System
Imports System.Linq
Imports System.Collections
Imports System.Collections.Generic

Imports Rhino
Imports Rhino.Geometry

Imports Grasshopper
Imports Grasshopper.Kernel
Imports Grasshopper.Kernel.Data
Imports Grasshopper.Kernel.Types
#endregion

Public Class Script_Instance
    Inherits GH_ScriptInstance

    #region Notes
    ''' Members:
    '''   Private Readonly RhinoDocument As RhinoDoc
    '''   Private Readonly GrasshopperDocument as GH_Document
    '''   Private Readonly Component As IGH_Component
    '''   Private Readonly Iteration As Integer
    '''
    ''' Methods:
    '''   Private Sub Print(ByVal text As String)
    '''   Private Sub Print(ByVal format As String, ByVal ParamArray args As Object())
    '''   Private Sub Reflect(ByVal obj As Object)
    '''   Private Sub Reflect(ByVal obj As Object, ByVal method_name As String)
    #endregion

    Private Sub RunScript(ByVal x As Object, ByVal y As Object, ByRef A As Object) 

    End Sub 

    Public Overrides ReadOnly Property ClippingBox() As BoundingBox
        Get
            Return BoundingBox.Empty
        End Get
    End Property

    Public Overrides Sub DrawViewportMeshes(ByVal args As IGH_PreviewArgs)
    End Sub

    Public Overrides Sub DrawViewportWires(ByVal args As IGH_PreviewArgs)
    End Sub

    Public Overrides Sub BeforeRunScript()
    End Sub

    Public Overrides Sub AfterRunScript()
    End Sub
End Class
");

    private static readonly Regex s_csRunScriptFinder = new Regex("private\\s+(async\\s+)?void\\s+RunScript\\s*\\(");
    #endregion
    #endregion

    #region Execution
    public static ScriptInstanceInfo GetInstanceInfo(ICode code, string text, ScriptInstanceInfo previous)
    {
      if (LanguageSpec.Python.Matches(code.LanguageSpec))
        return GH_PYScriptTransformer.GetInstanceInfo(code, text, previous);

      if (LanguageSpec.CSharp.Matches(code.LanguageSpec))
        return GH_CSScriptTransformer.GetInstanceInfo(code, text, previous);

      return ScriptInstanceInfo.Empty;
    }

    public static bool TryGetScriptInstanceTransformer(LanguageSpec languageSpec, bool addSolve, bool addPreview, bool marshInputs, FormatOptions formatOptions, out ITextTransformer transformer)
    {
      transformer = null;

      if (LanguageSpec.Python.Matches(languageSpec))
      {
        transformer = new GH_PYScriptInstanceTransformer(addSolve, addPreview, marshInputs, formatOptions);
        return true;
      }

      if (LanguageSpec.CSharp.Matches(languageSpec))
      {
        transformer = new GH_CSScriptInstanceTransformer(addSolve, addPreview);
        return true;
      }

      return false;
    }

    public static bool UpdateRunScriptSignature(ICode code, string text, out string xformed, bool marshInputs)
    {
      xformed = null;

      if (LanguageSpec.Python.Matches(code.LanguageSpec))
        return GH_PYScriptRunMethodTransformer.Transform(code, text, out xformed, marshInputs);

      return LanguageSpec.CSharp.Matches(code.LanguageSpec) && GH_CSScriptRunMethodTransformer.Transform(code, text, out xformed);
    }

    public static bool UpdateRunScriptSignature(Code code, bool marshInputs)
    {
      string text = code.Text;
      // The return value is always false, even after the text was updated.
      if (UpdateRunScriptSignature(code, text, out var xformed, marshInputs))
        code.Text.Set(xformed);
      return false;
    }

    private static bool TryFindRunScriptParams(string text, out int signatureStart, out int paramsStart, out ParameterListSyntax plist)
    {
      signatureStart = -1;
      paramsStart = -1;
      plist = null;

      // Every textual match is tried in turn. The first one whose parameter list parses with both
      // parentheses present is chosen, which skips matches inside comments or broken code.
      for (var match = s_csRunScriptFinder.Match(text); match.Success; match = match.NextMatch())
      {
        // Match.Length includes the "(" matched by the regex, so subtracting one lands the parse
        // on that parenthesis.
        var start = match.Index + match.Length - 1; // position of the opening parenthesis
        var list = SyntaxFactory.ParseParameterList(text, start, CSharpParseOptions.Default, false);
        if (!list.OpenParenToken.IsMissing && !list.CloseParenToken.IsMissing)
        {
          signatureStart = match.Index;
          paramsStart = start;
          plist = list;
          return true;
        }
      }

      return false;
    }

    #region Details
    private sealed class GH_CSScriptRunMethodSpecifier : CodeSpecifier<ParamSpecResult>
    {
      public GH_CSScriptRunMethodSpecifier() : base(ParamSpecResult.NotSpecified) { }
      protected override ParamSpecResult Parse(ICode code)
      {
        var text = code.Text;

        if (TryFindRunScriptParams(text, out _, out _, out var plist))
        {
          var inputs = new List<ScriptParamSpec>(); // regular inputs
          var dh_inputs = new List<ScriptParamSpec>(); // data hint inputs (upcast and specify data types)
          var names = text.GetImportedNamespaces();
          var prms = plist.Parameters;
          foreach (var prm in prms)
          {
            var name = prm.Identifier.ValueText;
            var type = prm.Type?.ToString() ?? typeof(object).Name;

            // A parameter written as a bare name, such as "x" with no type, is read by the parser
            // as a type with an empty identifier. The type's name is taken as the parameter name,
            // and the type falls back to object.
            if (String.IsNullOrEmpty(name))
            {
              if (prm.Type is not IdentifierNameSyntax idType) continue;
              name = idType.Identifier.ValueText;
              type = typeof(object).Name;
            }

            // The implicit document and environment parameters are never treated as user inputs.
            if (Grasshopper1Script.DOCUMENT_PARAM_NAME == name || Grasshopper1Script.ENVIRON_PARAM_NAME == name) continue;

            // out and ref parameters are outputs. They go into the second list as data hints
            // instead of inputs.
            var hint = prm.Modifiers.Any(SyntaxKind.OutKeyword) || prm.Modifiers.Any(SyntaxKind.RefKeyword);
            var access = ScriptParamAccess.Item;

            var genericType = GetGenericName(prm.Type);
            // Only single-argument generics are mapped to list or tree access. Other generics keep
            // Item access and their full type text.
            if (genericType is not null && genericType.TypeArgumentList.Arguments.Count == 1)
            {
              var access_kind = genericType.Identifier.ValueText;
              if ("DataTree" == access_kind)
              {
                access = ScriptParamAccess.Tree;
                type = genericType.TypeArgumentList.Arguments[0].ToString();
              }
              else if (
                "List" == access_kind ||
                "IEnumerable" == access_kind ||
                "IList" == access_kind
              ) {
                access = ScriptParamAccess.List;
                type = genericType.TypeArgumentList.Arguments[0].ToString();
              }
            }
            // Type names that cannot be resolved against the imported namespaces fall back to Any
            // instead of failing the parse.
            if (!GH_ScriptParam.TryGetParamType(names, type, out var itemType))
              itemType = ParamType.Any;
            var spec = new ScriptParamSpec(name, itemType, access: access);
            if (hint) dh_inputs.Add(spec);
            else inputs.Add(spec);
          }
          return new ParamSpecResult(true, true, inputs, dh_inputs);
        }

        return ParamSpecResult.NotSpecified;
      }
      private static GenericNameSyntax GetGenericName(TypeSyntax type)
      {
        switch (type)
        {
          case GenericNameSyntax name: return name;
          case QualifiedNameSyntax qual: return qual.Right as GenericNameSyntax;
          case AliasQualifiedNameSyntax alias: return alias.Name as GenericNameSyntax;
        }
        return null;
      }
    }

    private sealed class GH_PYScriptRunMethodSpecifier : ParamSpecifierByText
    {
      public static bool TryGetRunScriptParameters(string text, out string parameters, out bool hasStarArgs)
      {
        parameters = null;
        hasStarArgs = false;

        // The lazy group captures up to the first ')'. A default value containing parentheses
        // would cut the parameter list short.
        var match = s_runScriptFinder.Match(text);
        if (match.Success)
        {
          // Group 1: "arg1, arg2, arg3"
          parameters = match.Groups["params"].Value.Trim();
          hasStarArgs = parameters.Contains('*');
          return true;
        }

        return false;
      }
      private static readonly Regex s_runScriptFinder = new Regex("def RunScript\\((?<params>[\\s\\S]+?)?\\)");

      private static readonly Regex s_dotnetAccessFinder = new Regex("(IEnumerable|IList|List|DataTree)\\[(?<type>.+)\\]");

      private static readonly Regex s_pythonAccessFinder = new Regex("(list\\[(?<type>.+)\\]|list)");

      protected override ParamSpecResult Parse(ICode code)
      {
        // Grab parameter names from the 'RunScript(self, ...)' line
        if (TryGetRunScriptParameters(code.Text, out var prms, out var hasStarArgs))
        {
          // With star arguments, the inputs cannot be inferred. The result is marked unspecified,
          // with empty lists, so the component keeps its current parameters.
          if (hasStarArgs) return new ParamSpecResult(false, false, Array.Empty<ScriptParamSpec>(), Array.Empty<ScriptParamSpec>());

          bool isPy3 = LanguageSpec.Python3.Matches(code.LanguageSpec);
          var inputs = new List<ScriptParamSpec>();
          foreach (var inputName in prms.Split(','))
          {
            // Reject empty strings & self parameter
            if (String.IsNullOrEmpty(inputName) || inputName == "self") continue;

            var name = inputName.Trim();
            if (isPy3)
            {
              string type = typeof(object).Name;
              var access = ScriptParamAccess.Item;

              // Default mapping for parameter
              var strings = name.Split(':');
              // Only Python 3 reads annotations. "x: List[float]" gives name "x", access List and
              // type "float". An unannotated name stays object with Item access.
              if (strings.Length > 1)
              {
                name = strings[0].Trim();
                type = strings[1].Trim();

                // Unpack python type alias 'str' from String type
                if (PythonStringConverter.TryConvertTypeName(type, out var unpacked))
                  type = unpacked;

                var a_acc_match = s_dotnetAccessFinder.Match(type);
                if (a_acc_match is not null && a_acc_match.Success)
                {
                  // A .NET-style wrapper decides the access: DataTree gives Tree, while
                  // IEnumerable, IList and List give List.
                  access = type.Contains("DataTree") ? ScriptParamAccess.Tree : ScriptParamAccess.List;
                  type = a_acc_match.Groups["type"].Value;
                }
                else
                {
                  // The Python "list" form is tried only when no .NET wrapper matched. A bare
                  // "list" leaves the type group empty.
                  var p_acc_match = s_pythonAccessFinder.Match(type);
                  if (p_acc_match is not null && p_acc_match.Success)
                  {
                    access = ScriptParamAccess.List;
                    type = p_acc_match.Groups["type"].Value;
                  }
                }
              }

              GH_ScriptParam.TryGetParamType(type, out var paramType);
              inputs.Add(new ScriptParamSpec(name, paramType, access: access));
            }
            else
            {
              inputs.Add(new ScriptParamSpec(name));
            }
          }

          // NOTE: We are making an assumption that users do not provide data hints
          return new ParamSpecResult(true, false, inputs, Enumerable.Empty<ScriptParamSpec>());
        }

        return ParamSpecResult.NotSpecified;
      }
    }
    #endregion

    private sealed class GH_CSScriptTransformer : TextTransformer
    {
      public static ScriptInstanceInfo GetInstanceInfo(ICode code, string text, ScriptInstanceInfo previous)
      {
        var hasInstance = InstanceFinder.IsMatch(text);
        var hasSolveOverrides = SolveOverrideFinder.IsMatch(text);
        var hasPreviewOverrides = PreviewOverrideFinder.IsMatch(text);

        // The transition compares with the previous state. Gaining an instance class gives
        // Activated, losing it gives Deactivated, and no change gives None.
        var transition = previous.HasInstance
          ? (hasInstance
            ? ScriptModeTransition.None
            : ScriptModeTransition.ToScriptMode)
          : (hasInstance
            ? ScriptModeTransition.ToSDKMode
            : ScriptModeTransition.None
          );

        return new ScriptInstanceInfo(code, hasInstance, hasSolveOverrides, hasPreviewOverrides, transition);
      }

      public override bool Transform(BuildContext context, ICode code, string text, out string xformedText)
      {
        int line = 1; // line at cmd cursor or selection
        var builder = new System.Text.StringBuilder();
        var positionConverter = new TextLineConverter();

        var lines = text.ToLines(keepNewLine: true);
        foreach (var item in lines)
        {
          // We need to replace it, because the ScriptInstance we provide will safely break on our transformation method names
          #region Using Renames
          if (s_ghRefFinder.IsMatch(item))
          {
            builder.AppendLine("using Grasshopper.Kernel.Types;");
            builder.AppendLine("using GH_IO;");
            builder.AppendLine("using GH_IO.Serialization;");
            // One "using" line becomes three, which adds two lines before later positions.
            positionConverter.Move(line, 2); // Two lines were inserted
          }
          #endregion
          #region Instance Conversion
          else if (InstanceFinder.IsMatch(item))
          {
            // Since we are 'converting' a user written ScriptInstance to our own customized template, we must register the unique id.
            // This is required for Grasshopper ScriptInstances, as are expected to get the same instance back from a solution.
            builder.Append("__context__.Outputs[\"__gh_scriptinstance__\"] = new Script_Instance();");
            // The user's class is re-based onto Grasshopper1ScriptInstance, and an assignment is
            // written before it that publishes a new instance. The brace is kept on the same line
            // so the line count does not change.
            builder.Append("public class Script_Instance : RhinoCodePlatform.PriviZa.Languages.GH1.Grasshopper1ScriptInstance");
            if (item.TrimEnd().EndsWith("{")) builder.AppendLine(" {");
            else builder.AppendLine();
          }
          #endregion
          #region Dummy Transformations
          else if (s_printFinder.IsMatch(item) || s_printArgsFinder.IsMatch(item) || s_reflectFinder.IsMatch(item) || s_reflectMethodFinder.IsMatch(item))
            builder.AppendLine(string.Empty); // We remove these, since method impl is based on GH2 `this.Component`
          else if (s_rhinoDocFinder.IsMatch(item) || s_ghDocFinder.IsMatch(item) || s_ghCompFinder.IsMatch(item) || s_ghIterFinder.IsMatch(item))
            builder.AppendLine(string.Empty); // We remove these, because the Grasshopper likes to set it's instance fields in bulk
          #endregion
          else builder.AppendLine(item);
          line++;
        }

        // After the loop, line is one past the last line, so line - 1 is the total line count.
        positionConverter.End(line - 1); // Total lines
        this.PositionConverter = positionConverter;
        xformedText = builder.ToString();
        return true;
      }

      internal static readonly Regex InstanceFinder = new Regex("public\\s+class\\s+Script_Instance\\s+:\\s+GH_ScriptInstance");
      internal static readonly Regex SolveOverrideFinder = new Regex("(Before|After)RunScript\\(");
      internal static readonly Regex PreviewOverrideFinder = new Regex("DrawViewport(Wires|Meshes)\\(");

      private static readonly Regex s_ghRefFinder = new Regex("using\\s+Grasshopper.Kernel.Types;");

      private static readonly Regex s_printFinder = new Regex("private void Print\\(string text\\) \\{ \\/\\* Implementation hidden\\. \\*\\/ \\}");

      private static readonly Regex s_printArgsFinder = new Regex("private void Print\\(string format, params object\\[\\] args\\) \\{ \\/\\* Implementation hidden\\. \\*\\/ \\}");

      private static readonly Regex s_reflectFinder = new Regex("private void Reflect\\(object obj\\) \\{ \\/\\* Implementation hidden\\. \\*\\/ \\}");

      private static readonly Regex s_reflectMethodFinder = new Regex("private void Reflect\\(object obj, string method_name\\) \\{ \\/\\* Implementation hidden\\. \\*\\/ \\}");

      private static readonly Regex s_rhinoDocFinder = new Regex("private readonly RhinoDoc RhinoDocument;");

      private static readonly Regex s_ghDocFinder = new Regex("private readonly GH_Document GrasshopperDocument;");

      private static readonly Regex s_ghCompFinder = new Regex("private readonly IGH_Component Component;");

      private static readonly Regex s_ghIterFinder = new Regex("private readonly int Iteration;");
    }

    private sealed class GH_CSScriptSupportTransformer : ISupportTextTransformer
    {
      /// <summary>
      /// Test cases:
      ///
      /// public class Script_Instance : GH_ScriptInstance
      /// public class ComponentController: GH_ScriptInstance
      /// public class ComponentController:GH_ScriptInstance
      ///
      /// public class Script<i>Instance : RhinoCodePlatform.PriviZa.Languages.GH1.Grasshopper1ScriptInstance
      /// </summary>
      private static readonly Regex s_ghScriptInstanceMatcher = new Regex("(public\\s+class\\s+.+\\s+):\\s+GH_ScriptInstance");

      public static bool Transform(string text, int position, out string xformedText, out int xformedPosition)
      {
        xformedText = null;
        xformedPosition = 0;

        // Replace GH_ScriptInstance base type with our customized version
        var match = s_ghScriptInstanceMatcher.Match(text);
        if (match.Success)
        {
          xformedText = s_ghScriptInstanceMatcher.Replace(text, "$1: RhinoCodePlatform.PriviZa.Languages.GH1.Grasshopper1ScriptInstance");
          // The position is shifted only when it lies after the match. Positions before the
          // replaced base type keep their offset.
          if (position > match.Index) xformedPosition = position + (xformedText.Length - text.Length);
          else xformedPosition = position;
          return true;
        }

        return false;
      }

      public bool Transform(ICode code, string text, int position, out string xformedText, out int xformedPosition)
      {
        return Transform(text, position, out xformedText, out xformedPosition);
      }
    }

    private sealed class GH_CSScriptRunMethodTransformer : TextTransformer
    {
      public static bool Transform(ICode code, string text, out string xformedText)
      {
        xformedText = text;
        if (TryFindRunScriptParams(text, out var s_start, out var p_start, out var oldParams))
        {
          // Rewriting is skipped when the parameters already match the visible inputs followed by
          // the outputs, in order, including names, types and modifiers. Because of this, repeated
          // calls are idempotent.
          bool matches = ExpectedParamsMatch(code, text, oldParams, out var prms, out bool hasComments);

          if (matches) return false;

          var indent = GetIndent(text, s_start);
          // p_start - s_start is the width of the text before "(" on the signature line. It is
          // used to decide whether the single-line form fits within RUNSCRIPT_MAX_WIDTH.
          var newParams = GetParamList(prms, hasComments, p_start - s_start, text.GetLineEnding(), indent);
          // Span offsets are relative to the parse start p_start. They are converted back to
          // absolute positions before the old list is removed and the new one inserted.
          xformedText = text
            .Remove(p_start + oldParams.Span.Start, oldParams.Span.Length) // remove existing
            .Insert(p_start + oldParams.Span.Start, newParams);
          return true;
        }

        return false;
      }

      public override bool Transform(BuildContext context, ICode code, string text, out string xformedText)
      {
        return Transform(code, text, out xformedText);
      }

      private static bool ExpectedParamsMatch(ICode code, string text, ParameterListSyntax plist, out List<RunScriptParam> prms, out bool hasComments)
      {
        var inputs = code.Inputs.OfType<ScriptParam>().Where(p => !p.IsHidden).ToArray();
        var outputs = code.Outputs.OfType<ScriptParam>().Where(p => !p.IsHidden).ToArray();

        var namespaces = GetSafeNamespaces(text.GetImportedNamespaces()).ToArray();
        var prm_list = plist.Parameters;

        var indexLookup = new Dictionary<string, int>(prm_list.Count);
        // A duplicate parameter name keeps its last index, so comments are taken from the last
        // occurrence.
        for (int i = 0; i < prm_list.Count; i++)
          indexLookup[prm_list[i].Identifier.ValueText] = i;

        // The count must match before per-position checks are made. This also guarantees that
        // prm_list[prms.Count] stays in range below.
        bool sameParams = prm_list.Count == inputs.Length + outputs.Length;

        prms = new List<RunScriptParam>(inputs.Length + outputs.Length);
        hasComments = false;
        foreach (var input in inputs)
        {
          GetComments(plist, indexLookup, input.Name, out var notes, out var comments);
          var prm = new RunScriptParam(string.Empty, GetTypeName(namespaces, input), input.Name, notes, comments);
          // Inputs are compared in the order they are added, which requires input parameters to
          // come before output parameters.
          if (sameParams) sameParams = prm.Matches(prm_list[prms.Count]);
          prms.Add(prm);
          hasComments |= prm.IsCommented;
        }

        foreach (var output in outputs)
        {
          GetComments(plist, indexLookup, output.Name, out var notes, out var comments);
          var prm = new RunScriptParam(GH_SCRIPTINSTANCE_OUTPARAM, GetTypeName(namespaces, output), output.Name, notes, comments);
          if (sameParams) sameParams = prm.Matches(prm_list[prms.Count]);
          prms.Add(prm);
          hasComments |= prm.IsCommented;
        }

        return sameParams;
      }

      private static void GetComments(ParameterListSyntax plist, Dictionary<string, int> indexLookup, string name, out string[] notes, out string[] comments)
      {
        notes = Array.Empty<string>();
        comments = Array.Empty<string>();

        // Should not happen... probably
        if (!indexLookup.TryGetValue(name, out var index))
          return;

        var prms = plist.Parameters;
        var prm = prms[index];
        IEnumerable<SyntaxTrivia> leadingComments = prm.GetLeadingTrivia();
        IEnumerable<SyntaxTrivia> trailingComments = prm.GetTrailingTrivia();

        // The trivia after each comma belongs to the parameter in front of it. A comment written
        // after "x," therefore stays with x.
        if (index < prms.SeparatorCount)
          trailingComments = trailingComments.Concat(prms.GetSeparator(index).TrailingTrivia);
        // The last parameter has no comma. Trivia that sits before ")" is attached to it instead.
        if (index == (prms.Count - 1))
          trailingComments = trailingComments.Concat(plist.CloseParenToken.LeadingTrivia);

        notes = GetComments(leadingComments).ToArray();
        comments = GetComments(trailingComments).ToArray();
      }

      private static IEnumerable<string> GetComments(IEnumerable<SyntaxTrivia> trivias)
      {
        foreach (var comment in trivias)
        {
          if (comment.IsKind(SyntaxKind.SingleLineCommentTrivia) || comment.IsKind(SyntaxKind.MultiLineCommentTrivia))
            yield return comment.ToString();
        }
      }

      private static readonly string[][] s_conflictingNamespaces = new[] { new[] { "Eto.Drawing", "System.Drawing" } };
      private static IEnumerable<string> GetSafeNamespaces(IEnumerable<string> namespaces)
      {
        var names = new HashSet<string>(namespaces);
        foreach (var conflict in s_conflictingNamespaces)
        {
          // The namespaces are dropped only when Eto.Drawing is imported. Then both are removed,
          // so short type names are never ambiguous between the two Drawing namespaces.
          if (names.Contains(conflict[0])) // Only remove if we need to; otherwise order changes...
          {
            foreach (var name in conflict) names.Remove(name);
          }
        }
        return names.AsEnumerable();
      }

      private static string GetIndent(string text, int position)
      {
        var s_head = position > 0 ? text.LastIndexOf('\n', position - 1) + 1 : 0;
        var s_cur = s_head;
        while (s_cur < position && (text[s_cur] == ' ' || text[s_cur] == '\t')) s_cur++;
        if (s_cur > s_head)
        {
          var prefix = text.Substring(s_head, s_cur - s_head);
          // Continuation lines get twice the signature's own indent. For example, "  private void
          // RunScript(" gives a four-space indent. With no indent at all, two tabs are used.
          return prefix + prefix; // Add additional indentation
        }
        return "\t\t";
      }

      private static string GetParamList(List<RunScriptParam> prms, bool hasComments, int prefixLength, string newline, string indent)
      {
        var p_list = $"({string.Join(", ", prms.Select((p) => p.ToString()))})";
        // The one-line form is kept unless a comment has to be preserved or the line would be too
        // wide. Comments can only be kept in the multi-line form.
        if (hasComments || (prefixLength + p_list.Length) > RUNSCRIPT_MAX_WIDTH)
        {
          var n_max = prms.Count - 1;
          var builder = new StringBuilder("(");
          for (int i = 0; i < prms.Count; i++)
          {
            var prm = prms[i];
            var last = i == n_max;
            foreach (var note in prm.Notes)
              builder.Append(newline).Append(indent).Append(note);
            builder.Append(newline).Append(indent).Append(prm.ToString());

            if (!last) builder.Append(',');
            if (prm.Comments.Length > 0)
            {
              builder.Append(' ').Append(string.Join(" ", prm.Comments));
              // A trailing comment on the last parameter would swallow the ")" that follows. The
              // closing parenthesis is moved onto a new indented line.
              if (last) builder.Append(newline).Append(indent);
            }
          }
          builder.Append(')');
          p_list = builder.ToString();
        }
        return p_list;
      }

      private static string GetTypeName(IEnumerable<string> namespaces, Param param)
      {
        // Non-strict or Any parameters are always declared as object, whatever their value type.
        if (!param.IsStrict || param.ValueType == ParamType.Any)
          return "object";

        return param.ValueType.GetShortTypeName(namespaces);
      }

      private readonly struct RunScriptParam
      {
        public readonly string Modifier;
        public readonly string Type;
        public readonly string Name;
        public readonly string[] Notes;
        public readonly string[] Comments;

        public RunScriptParam(string modifier, string type, string name, string[] notes, string[] comments)
        {
          Modifier = modifier;
          Type = type;
          Name = name;
          Notes = notes;
          Comments = comments;
        }

        public bool IsCommented => Notes.Length > 0 || Comments.Length > 0;

        public bool Matches(ParameterSyntax prm)
        {
          // Modifiers are joined with spaces. An input's modifier is empty and an output's is the
          // out-parameter keyword, so this checks the direction as well as the name and type.
          if ((prm.Identifier.ValueText == Name) &&
            ((prm.Type?.ToString() ?? string.Empty) == Type) &&
            (string.Join(" ", prm.Modifiers.Select((m) => m.ValueText)) == Modifier))
            return true;

          return false;
        }

        public override string ToString()
        {
          if (Modifier.Length > 0) return $"{Modifier} {Type} {Name}";
          return $"{Type} {Name}";
        }
      }
    }

    private sealed class GH_CSScriptInstanceTransformer : TextTransformer
    {
      readonly bool _addSolve;
      readonly bool _addPreview;
      public GH_CSScriptInstanceTransformer(bool addSolve, bool addPreview)
      {
        _addSolve = addSolve;
        _addPreview = addPreview;
      }

      public override bool Transform(BuildContext context, ICode code, string text, out string xformedText)
      {
        bool xformed = false;
        xformedText = null;
        var newline = text
          .GetLineEnding() // I've had problems with translating \r\n -> \n, so I'm doing this dynamically
          .Contains('\r') ? SyntaxFactory.CarriageReturnLineFeed : SyntaxFactory.LineFeed;

        var finalText = text;
        // Plain scripts are wrapped into the instance template first. Text that already has an
        // instance class is left as it is.
        if (!GH_CSScriptTransformer.InstanceFinder.IsMatch(text))
        {
          finalText = ToScriptInstance(code, text, newline);
          xformed = true;
        }

        // Solve or preview members are added only when the original text has none. This avoids
        // duplicate overrides on repeated conversions.
        var addSolve = _addSolve && !GH_CSScriptTransformer.SolveOverrideFinder.IsMatch(text);
        var addPreview = _addPreview && !GH_CSScriptTransformer.PreviewOverrideFinder.IsMatch(text);
        if (addSolve || addPreview)
        {
          var instance = CSharpSyntaxTree.ParseText(finalText).GetRoot() as CompilationUnitSyntax;

          // Members are added to the first top-level class. In converted text this is
          // Script_Instance, because the template class is emitted before the user's own types.
          var rootClass = instance.ChildNodes().OfType<ClassDeclarationSyntax>().First();
          var updateClass = rootClass;

          var body = SyntaxFactory.Block();
          body = body
            .WithOpenBraceToken(body.OpenBraceToken.WithLeadingTrivia(newline, s_codeIndent).WithTrailingTrivia(newline))
            .WithCloseBraceToken(body.CloseBraceToken.WithLeadingTrivia(s_codeIndent));

          if (addSolve)
          {
            var before = SyntaxFactory.MethodDeclaration(SyntaxFactory.ParseTypeName("void").WithTrailingTrivia(SyntaxFactory.Space), "BeforeRunScript")
              .AddModifiers(
                SyntaxFactory.Token(SyntaxKind.PublicKeyword).WithLeadingTrivia(newline, s_codeIndent).WithTrailingTrivia(SyntaxFactory.Space),
                SyntaxFactory.Token(SyntaxKind.OverrideKeyword).WithTrailingTrivia(SyntaxFactory.Space)
              )
              .WithBody(body)
              .WithTrailingTrivia(newline);

            var after = SyntaxFactory.MethodDeclaration(SyntaxFactory.ParseTypeName("void").WithTrailingTrivia(SyntaxFactory.Space), "AfterRunScript")
              .AddModifiers(
                SyntaxFactory.Token(SyntaxKind.PublicKeyword).WithLeadingTrivia(newline, s_codeIndent).WithTrailingTrivia(SyntaxFactory.Space),
                SyntaxFactory.Token(SyntaxKind.OverrideKeyword).WithTrailingTrivia(SyntaxFactory.Space)
              )
              .WithBody(body)
              .WithTrailingTrivia(newline);
            updateClass = updateClass.AddMembers(before, after);
          }

          if (addPreview)
          {
            var clippingBox = SyntaxFactory.PropertyDeclaration(SyntaxFactory.ParseTypeName("BoundingBox").WithTrailingTrivia(SyntaxFactory.Space), "ClippingBox")
              .AddModifiers(
                SyntaxFactory.Token(SyntaxKind.PublicKeyword).WithLeadingTrivia(newline, s_codeIndent).WithTrailingTrivia(SyntaxFactory.Space),
                SyntaxFactory.Token(SyntaxKind.OverrideKeyword).WithTrailingTrivia(SyntaxFactory.Space)
              )
              .WithExpressionBody(
                SyntaxFactory.ArrowExpressionClause(SyntaxFactory.ParseExpression("BoundingBox.Empty").WithLeadingTrivia(SyntaxFactory.Space)).WithLeadingTrivia(SyntaxFactory.Space)
              ).WithSemicolonToken(SyntaxFactory.Token(SyntaxKind.SemicolonToken))
              .WithTrailingTrivia(newline);

            var drawMesh = SyntaxFactory.MethodDeclaration(SyntaxFactory.ParseTypeName("void").WithTrailingTrivia(SyntaxFactory.Space), "DrawViewportMeshes")
              .AddModifiers(
                SyntaxFactory.Token(SyntaxKind.PublicKeyword).WithLeadingTrivia(newline, s_codeIndent).WithTrailingTrivia(SyntaxFactory.Space),
                SyntaxFactory.Token(SyntaxKind.OverrideKeyword).WithTrailingTrivia(SyntaxFactory.Space)
              )
              .AddParameterListParameters(SyntaxFactory.Parameter(SyntaxFactory.Identifier("args")).WithType(SyntaxFactory.ParseTypeName("IGH_PreviewArgs").WithTrailingTrivia(SyntaxFactory.Space)))
              .WithBody(body)
              .WithTrailingTrivia(newline);

            var drawWire = SyntaxFactory.MethodDeclaration(SyntaxFactory.ParseTypeName("void").WithTrailingTrivia(SyntaxFactory.Space), "DrawViewportWires")
              .AddModifiers(
                SyntaxFactory.Token(SyntaxKind.PublicKeyword).WithLeadingTrivia(newline, s_codeIndent).WithTrailingTrivia(SyntaxFactory.Space),
                SyntaxFactory.Token(SyntaxKind.OverrideKeyword).WithTrailingTrivia(SyntaxFactory.Space)
              )
              .AddParameterListParameters(SyntaxFactory.Parameter(SyntaxFactory.Identifier("args")).WithType(SyntaxFactory.ParseTypeName("IGH_PreviewArgs").WithTrailingTrivia(SyntaxFactory.Space)))
              .WithBody(body)
              .WithTrailingTrivia(newline);
            updateClass = updateClass.AddMembers(clippingBox, drawMesh, drawWire);
          }

          instance = instance.ReplaceNode(rootClass, updateClass);
          finalText = CSharpSyntaxTree.Create(instance).ToString();
          xformed = true;
        }

        if (xformed) xformedText = finalText;
        return xformed;
      }

      private static string ToScriptInstance(ICode code, string text, SyntaxTrivia newline)
      {
        var oldUsings = CSharpSyntaxTree.ParseText(USINGS).GetRoot().ChildNodes().OfType<UsingDirectiveSyntax>().ToArray();
        var text_items = CSharpSyntaxTree.ParseText(text).GetRoot().ChildNodes();

        var count = 0;
        var usings = new List<UsingDirectiveSyntax>();
        var uds = text_items.OfType<UsingDirectiveSyntax>().ToArray();
        foreach (var current in uds)
        {
          var prm = current;
          // Only the first using keeps its leading trivia, which is usually the file header
          // comment. A newline is added when it has none.
          if (count == 0)
          {
            if (current.HasLeadingTrivia)
              prm = prm.WithLeadingTrivia(current.GetLeadingTrivia());
            else
              prm = prm.WithLeadingTrivia(newline);
          }
          if (count == uds.Length - 1)
          {
            prm = prm.WithTrailingTrivia(newline);
          }

          // Replaces if statement name matching instance 'using' (that we don't already have)
          bool overridding = false;
          var text_using = prm.ToString();
          for (int i = 0; i < oldUsings.Length; i++)
          {
            // A user using that contains a template using replaces it in place. This keeps the
            // template order and avoids duplicates; all other usings are appended after.
            if (text_using.Contains(oldUsings[i].ToString()))
            {
              oldUsings[i] = prm;
              overridding = true;
              break;
            }
          }
          if (!overridding) usings.Add(prm);

          count++;
        }

        var classinstance = CSharpSyntaxTree.ParseText(SCRIPTINSTANCE).GetRoot().ChildNodes().OfType<ClassDeclarationSyntax>().First();
        var statements = SyntaxFactory.Block();
        var methods = new List<MethodDeclarationSyntax>();

        statements = statements.WithOpenBraceToken(statements.OpenBraceToken.WithLeadingTrivia(newline, s_indent).WithTrailingTrivia(newline));
        var globalstments = text_items.OfType<GlobalStatementSyntax>().ToArray();
        foreach (var item in globalstments)
        {
          // Top-level local functions become private methods, because the statements move inside
          // RunScript and could not reach them otherwise.
          if (item.Statement is LocalFunctionStatementSyntax function)
          {
            var funcDeclarationBlock = function.Body;
            funcDeclarationBlock = funcDeclarationBlock
              ?.WithOpenBraceToken(funcDeclarationBlock.OpenBraceToken.WithLeadingTrivia(s_indent))
              .WithCloseBraceToken(funcDeclarationBlock.CloseBraceToken.WithLeadingTrivia(s_indent));

            // We convert local functions, to methods of the class
            var method = SyntaxFactory.MethodDeclaration(function.ReturnType.WithoutLeadingTrivia(), function.Identifier)
              .WithParameterList(function.ParameterList)
              .AddModifiers(SyntaxFactory.Token(SyntaxKind.PrivateKeyword).WithTrailingTrivia(SyntaxFactory.Space))
              .WithBody(funcDeclarationBlock)
              .WithExpressionBody(function.ExpressionBody)
              .WithSemicolonToken(function.SemicolonToken)
              .WithLeadingTrivia(newline, s_indent)
              .WithTrailingTrivia(newline);
            methods.Add(method);
            continue;
          }

          // We copy the structure of the code to the script instance
          statements = statements.AddStatements(item.Statement.WithLeadingTrivia(s_codeIndent));
        }

        statements = statements.WithCloseBraceToken(statements.CloseBraceToken.WithLeadingTrivia(s_indent));
        var runScript = SyntaxFactory.MethodDeclaration(SyntaxFactory.ParseTypeName("void").WithTrailingTrivia(SyntaxFactory.Space), "RunScript")
          .AddModifiers(SyntaxFactory.Token(SyntaxKind.PrivateKeyword).WithTrailingTrivia(SyntaxFactory.Space))
          .WithBody(statements)
          .WithLeadingTrivia(SyntaxFactory.Comment(SCRIPTINSTANCE_COMMENTS))
          .WithTrailingTrivia(newline);

        var updateClass = classinstance.AddMembers(runScript);
        var members = methods.ToArray<MemberDeclarationSyntax>();
        updateClass = updateClass.AddMembers(members).WithLeadingTrivia(newline);

        // The instance class is emitted before the user's enums, classes and namespaces. The
        // transformer above depends on this when it picks the first class.
        var document = SyntaxFactory.CompilationUnit().AddUsings(oldUsings.Concat(usings).ToArray()).AddMembers(updateClass);
        var enums = text_items.OfType<EnumDeclarationSyntax>().ToArray();
        document = document.AddMembers(enums);

        var classes = text_items.OfType<TypeDeclarationSyntax>().ToArray();
        document = document.AddMembers(classes);

        var namespaces = text_items.OfType<NamespaceDeclarationSyntax>().ToArray();
        document = document.AddMembers(namespaces);

        var documentOutput = CSharpSyntaxTree.Create(document.WithTrailingTrivia(newline)).ToString();

        // After wrapping, the RunScript signature is aligned with the component's inputs and
        // outputs. If it already matches, the wrapped text is returned unchanged.
        if (GH_CSScriptRunMethodTransformer.Transform(code, documentOutput, out var final))
          return final;
        return documentOutput;
      }

      #region Scripts
      static readonly SyntaxTrivia s_indent = SyntaxFactory.Whitespace("  ");
      static readonly SyntaxTrivia s_codeIndent = SyntaxFactory.Whitespace("    ");
      #endregion
    }

    private sealed class GH_PYScriptRunMethodTransformer : TextTransformer
    {
      #region Scripts
      private static readonly string s_runScriptFormat = "def RunScript(self{0})";
      #endregion

      readonly bool _marshInputs;
      public GH_PYScriptRunMethodTransformer(bool marshInputs)
      {
        _marshInputs = marshInputs;
      }

      /// <summary>
      /// Singleline mode lets ".*?" run across line breaks. A signature that was wrapped onto
      /// several lines is therefore replaced as a whole.
      /// </summary>
      private static readonly Regex s_runScriptFinder = new Regex("def RunScript\\(.*?\\)", RegexOptions.Singleline);

      public override bool Transform(BuildContext context, ICode code, string text, out string xformedText)
      {
        xformedText = null;
        return s_runScriptFinder.IsMatch(text) && Transform(code, text, out xformedText, _marshInputs);
      }

      public static bool Transform(ICode code, string text, out string xformedText, bool marshInputs)
      {
        xformedText = text;

        // Don't process if parameters list is invalid
        if (GH_PYScriptRunMethodSpecifier.TryGetRunScriptParameters(text, out _, out var hasStarArgs)
          && hasStarArgs) return false;

        var inputs = code.Inputs.OfType<ScriptParam>().Where(p => !p.IsHidden).ToArray();
        var isPy3 = code.LanguageSpec.Version.Major == 3;
        var sb = new StringBuilder();

        // Prepare arguments
        if (inputs.Length >= 1) sb.Append(", ");

        int lastIdx = inputs.Length - 1;
        for (int i = 0; i < inputs.Length; i++)
        {
          var input = inputs[i];
          sb.Append(input.Name);

          if (isPy3 && !(input.ValueType == ParamType.Any))
          {
            if (input.ValueType.Type == typeof(string))
              sb.Append(": str");
            else if (input.ValueType.Type == typeof(double) || input.ValueType.Type == typeof(float))
              sb.Append(": float");
            else
            {
              // insert full type name for dotnet types
              string typeName = input.ValueType.IsPrimitive
                ? input.ValueType.Name
                : input.ValueType.FullName;

              // this handles the weird... python hints later used for these cases
              if (ScriptParamAccess.Item < input.Access)
              {
                typeName = typeName
                  .Replace("<double>", "[float]")
                  .Replace("<string>", "[str]")
                  .Replace("<object>", "[object]")
                  .Replace("<", "[").Replace(">", "]");
              }
              if (ScriptParamAccess.List == input.Access)
              {
                // List inputs that are marshalled arrive as Python lists. The .NET collection name
                // is dropped and only the bracketed item type is kept, so "List[float]" becomes
                // "list[float]". This relies on the Replace calls above having already put a '['
                // into the name.
                if (marshInputs)
                {
                  var bracket = typeName.IndexOf('[');
                  typeName = bracket >= 0 ? $"list{typeName.Substring(bracket)}" : $"list[{typeName}]";
                }
              }
              sb.Append(": ");
              sb.Append(typeName);
            }
          }

          if (i < lastIdx) sb.Append(", ");
        }

        var runScript = string.Format(s_runScriptFormat, sb);
        // Signatures longer than 80 characters are split at every comma and put on continuation
        // lines with three indents. A type hint such as "DataTree[object]" has no comma inside it,
        // so the split never cuts through a hint.
        if (runScript.Length > 80)
        {
          var indent = text.GetIndentation();
          runScript = string.Join($",\n{indent}{indent}{indent}", runScript.Split(',').Select((s) => s.Trim()));
        }

        // If the rebuilt signature is already in the text, nothing is rewritten. This lets callers
        // treat a false result as "already up to date" and keeps them from looping.
        if (text.Contains(runScript)) return false;

        xformedText = s_runScriptFinder.Replace(text, runScript);
        return true;
      }
    }

    private sealed class GH_PYScriptTransformer : TextTransformer
    {
      public static ScriptInstanceInfo GetInstanceInfo(ICode code, string text, ScriptInstanceInfo previous)
      {
        var hasInstance = InstanceFinder.IsMatch(text);
        var hasSolveOverrides = SolveOverrideFinder.IsMatch(text);
        var hasPreviewOverrides = PreviewOverrideFinder.IsMatch(text);

        var transition = previous.HasInstance
          ? (hasInstance
            ? ScriptModeTransition.None
            : ScriptModeTransition.ToScriptMode)
          : (hasInstance
            ? ScriptModeTransition.ToSDKMode
            : ScriptModeTransition.None
          );

        return new ScriptInstanceInfo(code, hasInstance, hasSolveOverrides, hasPreviewOverrides, transition);
      }

      internal static readonly Regex InstanceFinder = new Regex("class\\s+(?<name>.+)\\((component|Grasshopper.Kernel.GH_ScriptInstance)\\):");
      internal static readonly Regex SolveOverrideFinder = new Regex("(Before|After)RunScript\\(");
      internal static readonly Regex PreviewOverrideFinder = new Regex("DrawViewport(Wires|Meshes)\\(");

      public override bool Transform(BuildContext context, ICode code, string text, out string xformedText)
      {
        int line = 1;
        var builder = new StringBuilder();
        var positionConverter = new TextLineConverter();

        var indent = text.GetIndentation();
        var className = string.Empty;
        var lines = text.ToLines(keepNewLine: true);
        foreach (var item in lines)
        {
          var match = InstanceFinder.Match(item);
          if (match.Success)
          {
            // Swap the base type and attach the context plumbing to the user's class
            className = match.Groups["name"].Value;
            builder.AppendLine("from System.Collections import ICollection as __pynet_system_icollection__");
            builder.AppendLine("from System.Collections import IEnumerable as __pynet_system_ienumerable__");
            builder.AppendLine("import RhinoCodePlatform");
            builder.AppendLine($"class {className}(RhinoCodePlatform.PriviZa.Languages.GH1.Grasshopper1ScriptInstance):");
            // Three lines of imports are written ahead of the class line, so later positions move
            // down by three.
            positionConverter.Move(line, 3);

            builder.Append(
              $"\n{indent}def __initContext(self, _context):" +
              $"\n{indent}{indent}global ghenv" +
              $"\n{indent}{indent}ghenv = _context.Inputs.Get(\"{Grasshopper1Script.ENVIRON_PARAM_NAME}\")" +
              $"\n{indent}{indent}global ghdoc" +
              $"\n{indent}{indent}ghdoc = _context.Inputs.Get(\"{Grasshopper1Script.DOCUMENT_PARAM_NAME}\")" +
              $"\n{indent}{indent}__builtins__['ghenv'] = ghenv" +
              $"\n{indent}{indent}__builtins__['ghdoc'] = ghdoc" +
              $"\n{indent}{indent}import scriptcontext" +
              $"\n{indent}{indent}scriptcontext.id = 2" +
              $"\n{indent}{indent}scriptcontext.doc = ghenv.LegacyDocument" +
              $"\n{indent}def __deinitContext(self):" +
              $"\n{indent}{indent}__builtins__['ghenv'] = None" +
              $"\n{indent}{indent}import scriptcontext" +
              $"\n{indent}{indent}scriptcontext.id = 0" +
              $"\n{indent}{indent}scriptcontext.doc = None" +
              $"\n{indent}def Initialize(self): self.__enter__()" +
              $"\n{indent}def Dispose(self): self.__exit__()" +
              $"\n{indent}def InvokeRunScript(self, _context, _code):" +
              $"\n{indent}{indent}_args = []" +
              $"\n{indent}{indent}for _input in _code.Inputs:" +
              $"\n{indent}{indent}{indent}if _input.IsHidden: continue" +
              $"\n{indent}{indent}{indent}_res, _value = _context.Inputs.TryGet(_input)" +
              $"\n{indent}{indent}{indent}_args.append(_value if _res else None)" +
              $"\n{indent}{indent}self.__initContext(_context)" +
              $"\n{indent}{indent}_outputs = self.RunScript(*_args)" +
              $"\n{indent}{indent}self.__deinitContext()" +
              $"\n{indent}{indent}_outcount = _code.Outputs.Count" +
              $"\n{indent}{indent}if not isinstance(_outputs, str) and isinstance(_outputs, (tuple, list, __pynet_system_icollection__, __pynet_system_ienumerable__)):" +
              $"\n{indent}{indent}{indent}if _outcount != len(_outputs):" +
              $"\n{indent}{indent}{indent}{indent}if _outcount == 1: _outputs = [list(_outputs)]" +
              $"\n{indent}{indent}{indent}{indent}else: raise Exception('{OUTPUT_MISMATCH_ERROR}')" +
              $"\n{indent}{indent}else:" +
              $"\n{indent}{indent}{indent}_outputs = [_outputs]" +
              $"\n{indent}{indent}{indent}_outcount = 1" +
              $"\n{indent}{indent}_index = 0" +
              $"\n{indent}{indent}for _output in _code.Outputs:" +
              $"\n{indent}{indent}{indent}if _index >= _outcount: break" +
              $"\n{indent}{indent}{indent}_context.Outputs.Set(_output, _outputs[_index])" +
              $"\n{indent}{indent}{indent}_index += 1" +
              "\n");
            // The 40 lines of injected context plumbing start one line after the class line.
            // Compile positions after that point are shifted so that diagnostics still map back to
            // the user's lines.
            positionConverter.Move(line + 1, 40);
          }
          else
          {
            builder.AppendLine(item);
          }
          line++;
        }

        positionConverter.End(line);
        // The instance registration runs only when a class header was found. Plain scripts never
        // publish an instance.
        if (!string.IsNullOrEmpty(className))
        {
          // Register the instance so it can be picked up after the run
          builder.Append(
            $"\ndef __gh_enter__(self):\n{indent}return self\n" +
            $"if not hasattr({className}, \"__enter__\"): setattr({className}, \"__enter__\", __gh_enter__) \n\n" +
            $"def __gh_exit__(self):\n{indent}return self\n" +
            $"if not hasattr({className}, \"__exit__\"): setattr({className}, \"__exit__\", __gh_exit__) \n\n" +
            $"__ghscript_instance__ = {className}()\n" +
            $"__context__.Outputs[\"{Grasshopper1Script.GH_SCRIPTINSTANCE_VAR}\"] = __ghscript_instance__\n");
        }

        this.PositionConverter = positionConverter;
        xformedText = builder.ToString();
        return true;
      }
    }

    private sealed partial class GH_PYScriptInstanceTransformer : TextTransformer
    {
      readonly bool _addSolve;
      readonly bool _addPreview;
      readonly bool _marshInputs;
      readonly FormatOptions _fmtOpts;
      public GH_PYScriptInstanceTransformer(bool addSolve, bool addPreview, bool marshInputs, FormatOptions formatOptions)
      {
        _addSolve = addSolve;
        _addPreview = addPreview;
        _marshInputs = marshInputs;
        _fmtOpts = formatOptions;
      }

      /// <summary>
      /// Precondition: Code is not already a ScriptInstance.
      /// </summary>
      private static string ToScriptInstance(ICode code, string text, string indent, bool marshInputs)
      {
        var lines = text.ToLines(keepNewLine: true);
        var builder = new StringBuilder();
        // Leading comments and docstrings stay at the top. When there are none, the default
        // docstring is written.
        CopyComments(builder, ref lines, "#", "\"\"\"", "\"\"\"", "\"\"\"Grasshopper Script Instance\"\"\"", out var head);
        builder.Append("import System\nimport Rhino\nimport Grasshopper\n\nimport rhinoscriptsyntax as rs\n");
        // Imports that follow the header are kept at module level, so the module-level names they
        // bind stay visible to the method body.
        CopyImports(builder, ref lines, head, (l) => l.StartsWith("from") || l.StartsWith("import"), out head);
        builder.Append(
          $"\nclass MyComponent(Grasshopper.Kernel.GH_ScriptInstance):\n{indent}def RunScript(self, x, y):\n");
        // Body lines up to the first top-level "def " go into RunScript with two levels of indent.
        // The functions from that point on are copied out unchanged by CopyRemaining.
        CopyMainScope(builder, ref lines, head, indent, out head);
        CopyRemaining(builder, ref lines, head);
        var xformedText = builder.ToString().Trim() + Environment.NewLine;
        // The placeholder "x, y" signature is replaced with the component's actual inputs.
        if (Grasshopper1Script.GH_PYScriptRunMethodTransformer.Transform(code, xformedText, out var final, marshInputs))
          return final;
        return xformedText;
      }

      private static void CopyComments(StringBuilder builder, ref string[] lines, string singleMarker, string blockStart, string blockEnd, string defaultStr, out int head)
      {
        head = -1;
        bool wroteLines = false;
        bool wroteComments = false;
        bool inComment = false;

        for (int i = 0; i < lines.Length; i++)
        {
          var line = lines[i];
          // Blank lines before the first content line are skipped. After that, blank lines are
          // copied as they are.
          if (!(string.IsNullOrWhiteSpace(line) && !wroteLines))
          {
            wroteLines = true;

            if (line.StartsWith(singleMarker))
            {
              wroteComments = true;
              builder.AppendLine(line);
              continue;
            }
            if (!inComment && line.StartsWith(blockStart))
            {
              wroteComments = true;
              // A docstring that opens and closes on the same line does not start a block.
              var trimmed = line.TrimEnd();
              inComment = !(trimmed.Length >= blockStart.Length + blockEnd.Length && trimmed.EndsWith(blockEnd));
              builder.AppendLine(line);
              continue;
            }
            if (inComment && line.TrimEnd().EndsWith(blockEnd))
            {
              inComment = false;
              builder.AppendLine(line);
              continue;
            }
            if (string.IsNullOrWhiteSpace(line) | inComment)
            {
              builder.AppendLine(line);
              continue;
            }

            head = i;
            break;
          }
        }
        // head stays -1 if the whole text is comments. Later copy steps then start again from line
        // 0.
        if (!wroteComments) builder.AppendLine(defaultStr);
      }

      private static void CopyImports(StringBuilder builder, ref string[] lines, int fromHead, Func<string, bool> filter, out int head)
      {
        head = -1;
        var writeLines = false;
        for (int i = fromHead >= 0 ? fromHead : 0; i < lines.Length; i++)
        {
          var line = lines[i];
          if (!(string.IsNullOrWhiteSpace(line) && !writeLines))
          {
            writeLines = true;
            if (filter(line))
            {
              builder.AppendLine(line);
              continue;
            }
            if (string.IsNullOrWhiteSpace(line))
            {
              builder.AppendLine(line);
              continue;
            }
            head = i;
            break;
          }
        }
      }

      private static void CopyMainScope(StringBuilder builder, ref string[] lines, int fromHead, string indent, out int head)
      {
        head = -1;
        var writeLines = false;

        for (int i = fromHead >= 0 ? fromHead : 0; i < lines.Length; i++)
        {
          var line = lines[i];
          if (!(string.IsNullOrWhiteSpace(line) && !writeLines))
          {
            writeLines = true;
            if (line.StartsWith("def "))
            {
              head = i;
              break;
            }

            builder.Append(indent);
            builder.Append(indent);
            builder.AppendLine(line);
          }
        }

        builder.Append(indent);
        builder.Append(indent);
        builder.AppendLine("return");
        builder.AppendLine();
        builder.AppendLine();
        // If no "def" follows, head is set past the end so that CopyRemaining copies nothing.
        head = head < 0 ? lines.Length : head;
      }

      private static void CopyRemaining(StringBuilder builder, ref string[] lines, int fromHead)
      {
        for (int i = fromHead >= 0 ? fromHead : 0; i < lines.Length; i++)
        {
          builder.AppendLine(lines[i]);
        }
      }
    }

    private sealed class GH_PYScriptSupportTransformer : ISupportTextTransformer
    {
      /// <summary>
      /// Test cases:
      ///
      /// class component(component):
      /// class ComponentController(component):
      /// class ComponentController (component):
      /// class ComponentController(component):
      /// class ComponentController(Grasshopper.Kernel.GH_ScriptInstance):
      /// class Script_Instance(component):
      ///
      /// class Script_Instance(import RhinoCodePlatform.PriviZa.Languages.GH1.Grasshopper1ScriptInstance):
      /// </summary>
      private static readonly Regex s_ghScriptInstanceMatcher = new Regex("(class\\s+.+)\\(\\s*(component|Grasshopper.Kernel.GH_ScriptInstance)\\s*\\):");

      public bool Transform(ICode code, string text, int position, out string xformedText, out int xformedPosition)
      {
        xformedText = null;
        xformedPosition = 0;

        // Replace GH_ScriptInstance base type with our customized version
        var match = s_ghScriptInstanceMatcher.Match(text);
        if (match.Success)
        {
          // "import RhinoCodePlatform" is put on its own line before the header so that the new
          // base name resolves; a class header cannot follow ";" on the same line in Python.
          xformedText = s_ghScriptInstanceMatcher.Replace(text, "import RhinoCodePlatform\n$1(RhinoCodePlatform.PriviZa.Languages.GH1.Grasshopper1ScriptInstance):");
          var capture = match.Groups[0].Captures[0];
          int xformedOffset = capture.Index + capture.Value.Length;
          // The cursor moves only when it lies at or after the end of the replaced header.
          // Everything before that is unchanged by the substitution.
          if (position >= xformedOffset) xformedPosition = position + (xformedText.Length - text.Length);
          else xformedPosition = position;
          return true;
        }

        return false;
      }
    }

    private sealed class GH_PYScriptTraceTransformer : TextTransformer
    {
      private static readonly Regex s_defFinder = new Regex("def\\s+.+\\(");

      public override bool Transform(BuildContext context, ICode code, string text, out string xformedText)
      {
        // Only scripts in instance form are traced. For any other text the transformer reports no
        // change.
        if (!GH_PYScriptTransformer.InstanceFinder.IsMatch(text))
        {
          xformedText = null;
          return false;
        }

        int line = 1;
        var builder = new StringBuilder();
        var positionConverter = new TextLineConverter();

        var indent = text.GetIndentation();
        var lines = text.ToLines(keepNewLine: true);
        foreach (var item in lines)
        {
          if (s_defFinder.IsMatch(item))
          {
            var sb = new StringBuilder();
            // The new lines must sit one level deeper than the def. The depth is found by counting
            // how many indent units precede the def on its line, then adding one.
            for (int ic = 0; ic < (item.IndicesOf(indent, true).Count() + 1); ic++) sb.Append(indent);
            var add_indent = sb.ToString();
            builder.AppendLine(item);
            builder.AppendLine($"{add_indent}__pynet_sys__._getframe(0).f_trace = __pynet_tracefunc__");
            builder.AppendLine($"{add_indent}__pynet_sys__.settrace(__pynet_tracefunc__)");
            // Two trace lines follow every signature, so positions from the next line on shift by
            // two.
            positionConverter.Move(line + 1, 2); // Two lines added below the signature
          }
          else
          {
            builder.AppendLine(item);
          }
          line++;
        }

        positionConverter.End(line - 1); // Total lines
        this.PositionConverter = positionConverter;
        xformedText = builder.ToString();
        return true;
      }
    }

    /// <summary>
    /// Information regarding changes to the script defintion/presence(?) of a ScriptInstance
    /// </summary>
    public sealed partial class ScriptInstanceInfo
    {
      public static ScriptInstanceInfo Empty { get; } = new ScriptInstanceInfo();
      private static string GetSignature(ICode icode) =>
        #pragma warning disable CS0618 // Type or member is obsolete
        Rhino.Runtime.Code.Storage.StorageCharData.ComputeSignature(icode.Text);
        #pragma warning restore CS0618 // Type or member is obsolete

      public bool HasInstance { get; }
      public bool HasSolveOverrides { get; }
      public bool HasPreviewOverrides { get; }

      public ScriptModeTransition ModeTransition { get; private set; }

      public bool IsValid(ICode code) => GetSignature(code) == _textSignature;
      public void ResetTransition() => ModeTransition = ScriptModeTransition.None;
    }

    #endregion

    #region IGH_ScriptComponent Implementation
    public bool Locked { get; set; }
    public bool Hidden { get; set; }

    public ScriptInstanceInfo GetInstanceInfo()
    {
      ICode code;
      Rhino.Runtime.Code.Code cachedCode;
      if (this.TryGetCode(out cachedCode)) code = cachedCode;
      else code = this;
      // The instance info is recomputed only when the text signature changes. The previous info is
      // passed in so the mode transition can be worked out.
      if (!_instanceInfo.IsValid(code))
      {
        _instanceInfo = GetInstanceInfo(code, code.Text, _instanceInfo);
      }
      return _instanceInfo;
    }

    public void UpdateRunScriptSignature()
    {
      if (TryGetCode(out var code))
        UpdateRunScriptSignature(code, MarshInputs);
    }

    public void ConvertToScriptInstance(bool addSolve, bool addPreview)
    {
      ConvertToScriptInstance(addSolve, addPreview, FormatOptions.Empty);
    }

    public void ConvertToScriptInstance(bool addSolve, bool addPreview, FormatOptions formatOptions)
    {
      if (TryGetScriptInstanceTransformer(LanguageSpec, addSolve, addPreview, MarshInputs, formatOptions, out var transformer)
        && transformer.Transform(new BuildContext(), this, Text, out var xformedText))
      {
        Text = xformedText;
        // The cached code gets the same text, so the next build uses the converted form.
        if (TryGetCode(out var code))
          code.Text.Set(xformedText);
      }
    }

    public static void PrepareInputConverters(Code code, IScriptParameter param, RunContext context, ProxyDocument proxy)
    {
      var key = param.VariableName;
      context.Inputs.Set(key);
      var cnv = param.Converter;
      switch (param.Access)
      {
        case ScriptParamAccess.Item:
          if (cnv is PythonDynamicConverter pythonConverter)
          {
            context.Inputs.SetConverter(key, new GuidMarshIn(proxy, pythonConverter));
          }
          else
            context.Inputs.SetConverter(key, cnv as GooConverter ?? new GooConverter(cnv));
          break;
        case ScriptParamAccess.List:
          // A list is marshalled as a whole only under the All policy and when the language
          // supports it. Otherwise each item is converted.
          if (ConvertPolicy.All == context.Inputs.ConvertPolicy && code.CanMarshLists)
          {
            if (cnv is PythonDynamicConverter python)
              context.Inputs.SetConverter(key, code.CreateListMarshaller(new GuidMarshIn(proxy, python)));
            else context.Inputs.SetConverter(key, code.CreateListMarshaller(cnv as GooConverter ?? new GooConverter(cnv)));
          }
          else if (cnv is PythonDynamicConverter pythonDynaConverter)
            context.Inputs.SetConverter(key, new GuidMarshIn(proxy, pythonDynaConverter));
          else context.Inputs.SetConverter(key, new ListConverter(cnv));
          break;
        case ScriptParamAccess.Tree:
          if (cnv is PythonDynamicConverter pythonDynamicConverter)
            context.Inputs.SetConverter(key, new GuidMarshIn(proxy, pythonDynamicConverter));
          else context.Inputs.SetConverter(key, new TreeConverter(cnv));
          break;
        default: break; // Item vs List vs Tree
      }
    }

    public static void PrepareOutputConverters(IScriptParameter param, RunContext context, ProxyDocument proxy, bool marshGuids)
    {
      var key = param.VariableName;
      context.Outputs.Set(key);
      if (marshGuids)
      {
        context.Outputs.TrySetConverter(key, new GuidMarshOut(proxy, param.Converter, param.ExpandsItems));
      }
      else context.Outputs.TrySetConverter(key, new ExpandConverter(param.Converter, param.ExpandsItems));
    }

    void SetInputs(ILanguage language, GH_Component component, IGH_DataAccess dataAccess, RunContext context)
    {
      ResetInputs(context);

      int i = 0;
      foreach (var gh_param in component.Params.Input)
      {
        // Script inputs are paired with component inputs by position, so both collections must be
        // in the same order and have the same length.
        var param = Inputs.ElementAt(i);
        switch (gh_param.Access)
        {
          case GH_ParamAccess.item:
            {
              object data = null;
              if (dataAccess.GetData(i, ref data))
              {
                s_gooConverter.Cast(ConvertDirection.Incoming, data, out var val);
                context.Inputs.Set(param.Name, val, useType: true, overwrites: true);
              }
            } break;
          case GH_ParamAccess.list:
            {
              var list = new List<object>();
              if (dataAccess.GetDataList(i, list))
              {
                object val;
                var code = this.GetCode();
                // If conversion is set to all, use list converter
                if (ConvertPolicy.All == context.Inputs.ConvertPolicy && code.CanMarshLists)
                  code.CreateListMarshaller(s_gooConverter).Cast(ConvertDirection.Incoming, list, out val);
                else new ListConverter(param.ValueType).Cast(ConvertDirection.Incoming, list, out val);

                context.Inputs.Set(param.Name, val, useType: true, overwrites: true);
              }
              break;
            }
          case GH_ParamAccess.tree:
            {
              // GetDataTree writes its tree through the out slot in latch[1]. The generic method
              // is used so it can be typed to the parameter's goo type.
              object[] latch = new object[2] { i, null };
              if (TryGetGenericGetDataTree(gh_param.Type, out var generic))
              {
                var invoked = generic.Invoke(dataAccess, latch);
                if ((bool)invoked)
                {
                  new TreeConverter(param.ValueType).Cast(ConvertDirection.Incoming, latch[1], out var val);
                  context.Inputs.Set(param.Name, val, useType: true, overwrites: true);
                }
              }
              break;
            }
          default: break; // we never process anything else currently
        }
        i++;
      }

      // A per-iteration environment is set without overwrite. If the value set in BeforeSolve
      // still exists, it is kept.
      context.Inputs.Set(ENVIRON_PARAM_NAME, new ProxyScriptEnv(_proxy, dataAccess), useType: false, overwrites: false);
    }

    void SetOutputs(GH_Component component, RunContext context, IGH_DataAccess dataAccess)
    {
      var output_params = component.Params.Output;
      int i = 0;
      foreach (var output in output_params)
      {
        // Use this param definition to determine if we expand our result
        var param = Outputs.ElementAt(i);
        bool expands = param.Expands ?? true; // intent for new scripts
        // Expanding outputs first try the point-list fast path. If it does not apply, they use the
        // generic SetOutput.
        if (expands && Point3dListConverter.TrySetData(context, param, dataAccess, i)) i++;
        else
        {
          // Otherwise, we follow our output selection
          SetOutput(context, dataAccess, i, param.Name, expands);
          i++;
        }
      }
      // Output values are cleared after each iteration so the context does not keep the results
      // alive.
      context.Outputs.ResetValues(); // Important to clean up the instance (allow GC to do its thing)
    }

    public static void SetInput(IGH_DataAccess dataAccess, RunContext context, IScriptParameter param, int index, string name)
    {
      switch (param.Access)
      {
        case ScriptParamAccess.Item:
          {
            object data = null;
            if (dataAccess.GetData(index, ref data))
              context.Inputs.Set(name, data, useType: true, overwrites: true);
            break;
          }
        case ScriptParamAccess.List:
          {
            var list = new List<object>();
            if (dataAccess.GetDataList(index, list))
              context.Inputs.Set(name, list, useType: true, overwrites: true);
            break;
          }
        case ScriptParamAccess.Tree:
          {
            if (dataAccess.GetDataTree<IGH_Goo>(index, out GH_Structure<IGH_Goo> tree))
              context.Inputs.Set(name, tree, useType: true, overwrites: true);
            break;
          }
        default: break;
      }
    }

    public static void SetOutput(RunContext context, IGH_DataAccess dataAccess, int index, string name, bool expandCollections)
    {
      if (!context.Outputs.TryGet(name, out object value))
        return;

      // Missing or null outputs leave that slot empty.
      if (value is null) return;

      if (value is IGH_Goo goo)
      {
        dataAccess.SetData(index, goo);
        return;
      }
      if (value is System.Numerics.Complex complex)
      {
        dataAccess.SetData(index, new Grasshopper.Kernel.Types.Complex(complex.Real, complex.Imaginary));
        return;
      }

      switch (ConverterUtils.GetExpandKind(value, expandCollections))
      {
        case ExpandKind.GH_Struct:
          dataAccess.SetDataTree(index, (IGH_Structure)value);
          return;
        case ExpandKind.GH_DataTree:
          dataAccess.SetDataTree(index, (IGH_DataTree)value);
          return;
        case ExpandKind.Dictionary:
          // Dictionaries go out as their keys, not their values.
          dataAccess.SetDataList(index, ((IDictionary)value).Keys);
          return;
        case ExpandKind.Enumerable:
          dataAccess.SetDataList(index, (IEnumerable)value);
          return;
        case ExpandKind.Item:
          break;
      }
      dataAccess.SetData(index, value);
    }

    public static void ResetInputs(RunContext context)
    {
      context.Inputs.ResetValues();
    }

    public static void RunScript(RunContext context, Code code, object instance, GH_Component component, IGH_DataAccess dataAccess)
    {
      context.Inputs.ConvertAndMarsh(code);
      // The component and data access are passed in for this call so the instance can reach
      // per-iteration state.
      context.Inputs.Set("__gh_component__", component, useType: true, overwrites: true);
      context.Inputs.Set("__gh_dataAccess__", dataAccess, useType: true, overwrites: true);
      ((dynamic)instance).InvokeRunScript(context, code);
      context.Outputs.ConvertAndMarsh(code);
    }

    public void RegisterInputs(GH_Component component)
    {
      foreach (var param in Inputs)
      {
        var gh_param = Grasshopper1Extensions_Param.CreateParameter(param, -1);

        gh_param.Name = param.PrettyName; // NOTE: This is the 'pretty' local variable declaration name.
        gh_param.NickName = param.Name; // NOTE: This is the 'true' variable name.
        gh_param.Description = param.GetTaggedDescription(); // NOTE: Yeah, we have two description fields.

        gh_param.Access = (GH_ParamAccess)param.Access;
        if (gh_param is IGH_PreviewObject previewable)
          previewable.Hidden = !(param.IsPreviewCapable ?? true);
        gh_param.Optional = param.IsOptional ?? false;

        component.Params.RegisterInputParam(gh_param);
      }
    }

    public void RegisterOutputs(GH_Component component)
    {
      foreach (var param in Outputs)
      {
        var gh_param = Grasshopper1Extensions_Param.CreateParameter(param, -1);

        gh_param.Name = param.PrettyName; // NOTE: This is the 'pretty' local variable declaration name.
        gh_param.NickName = param.Name; // NOTE: This is the 'true' variable name.
        gh_param.Description = param.Description; // NOTE: Yeah, we have two description fields.

        if (gh_param is IGH_PreviewObject previewable && param.IsPreviewCapable.HasValue)
          previewable.Hidden = !param.IsPreviewCapable.Value;

        component.Params.RegisterOutputParam(gh_param);
      }
    }

    private bool TryGetGenericGetDataTree(Type ghgooType, out MethodInfo getDataTree)
    {
      getDataTree = null;
      var methods = typeof(IGH_DataAccess).GetMethods();
      foreach (var item in methods)
      {
        // The first GetDataTree overload whose first parameter is an int index is used.
        if (item.Name == "GetDataTree" && item.GetParameters()[0].ParameterType == typeof(int))
        {
          getDataTree = item.MakeGenericMethod(new[] { ghgooType });
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Prepare the model for execution.
    /// </summary>
    public void Prepare()
    {
    }

    /// <summary>
    /// Called when the component has been added to the current Grasshopper document.
    /// </summary>
    public void AddedToDocument(GH_Component component, GH_Document document)
    {

    }

    /// <summary>
    /// Called when the scripting component has been removed from a Grasshopper document.
    /// </summary>
    public void RemovedFromDocument(GH_Component component, GH_Document document)
    {

    }

    /// <summary>
    /// Called when all the attributes are required, good for customizing or overriding.
    /// </summary>
    public void CreateAttributes(GH_Component component)
    {
      component.Attributes = new GH_ScriptComponentAttributes(component);
      component.Params.RepairParamAssociations();
    }
    #endregion

    #region IScriptComponent Implementation
#if WINFORMS // context menus are Windows Forms menus: only in builds on the older SDK's Windows Forms build
    public void AppendAdditionalMenuItems(GH_Component component, System.Windows.Forms.ToolStripDropDown menu)
    {
      // Avoid accessing the instance if we are in an error state...
      if (HasBuildError) return;

      if (TryGetInstance(out dynamic instance))
        instance.AppendAdditionalMenuItems(menu);
    }
#endif

    public void BeginRunGroup()
    {
      _runGroup = m_cachedCode?.RunWith(new Grasshopper1RunGroup(m_cachedCode, _proxy), new ContextIdentity("<script-scope>"));
    }
    public void BeginRunGroup(RunContext context)
    {
      _runGroup = m_cachedCode?.RunWith(new Grasshopper1RunGroup(m_cachedCode, context, _proxy), context);
    }
    public void EndRunGroup()
    {
      _runGroup?.Dispose();
      _runGroup = null;
    }

    public void BeforeSolve(GH_Component component)
    {
      #region Prepare Code Model
      // Initialize Code Model
      if (!HasCode)
      {
        var model = this.CreateCode();
        foreach (var reference in References)
          model.References.Add(reference);
        model.Libraries.BuildPath = LibraryBuildPath;
        foreach (var library in Libraries)
          model.Libraries.Add(library);

        model.SetParams(this);

        // In instance scripts the user declares the identifiers, so they are not auto-declared.
        var hasInstance = GetInstanceInfo().HasInstance;
        // Setup information on identifiers
        foreach (var param in Enumerable.Concat(model.Inputs, model.Outputs))
          param.AutoDeclare = !hasInstance;
        // The document and environment inputs are added for everything except C# instance scripts.
        if (!(hasInstance && LanguageSpec.CSharp.Matches(model.Language.Id)))
        {
          // NOTE: Having the values is **required** to satisfy conventional GhPython document & enviromental behavior.
          model.Inputs.Add(DocumentParam);
          model.Inputs.Add(EnvironParam);
        }
      }
      #endregion
      #region Initialize Context
      // Create execution context
      PrepareContext(component, _ctx);

      #endregion

      #region Build Code
      // Attempt to build (or reuse cached) code
      TryBuild(_ctx, out var diagnosis);
      // Build diagnostics are shown on the component only when the build failed.
      if (HasBuildError)
      {
        foreach (var item in diagnosis)
        {
          switch (item.Severity)
          {
            case Rhino.Runtime.Code.Diagnostics.DiagnosticSeverity.Warning:
              component.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, item.Message);
              break;
            case Rhino.Runtime.Code.Diagnostics.DiagnosticSeverity.Info:
              component.AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, item.Message);
              break;
            case Rhino.Runtime.Code.Diagnostics.DiagnosticSeverity.Error:
#if OTHER_VERSION
            case Rhino.Runtime.Code.Diagnostics.DiagnosticSeverity.Critical:
#endif
              component.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, item.Message);
              break;
          }
        }
        return;
      }
      #endregion

      #region Prepare Variables
      if (_proxy == null)
        _proxy = new ProxyDocument(component);

      PrepareConverters(component, _ctx, _proxy);
      // These are set without overwrite, so values that already exist are kept.
      _ctx.Inputs.Set(DOCUMENT_PARAM_NAME, _proxy, useType: false, overwrites: false);
      _ctx.Inputs.Set(ENVIRON_PARAM_NAME, new ProxyScriptEnv(_proxy), useType: false, overwrites: false);

      #endregion

      #region {Execution|Debugging} Info
      // A run group bound to the context is started only when an instance exists. Plain scripts
      // use the generic script scope.
      if (TryGetInstance(out dynamic instance))
      {
        BeginRunGroup(_ctx);
        instance.BeforeRunScript();
      }
      else BeginRunGroup();
      #endregion
    }

    public void Solve(GH_Component component, IGH_DataAccess dataAccess)
    {
      if (HasBuildError) return;
      if (!TryGetCode(out var code)) return;

      // Convert GH_Structure<IGH_Goo> to <From(object)>
      SetInputs(code.Language, component, dataAccess, _ctx);

      #region Run Script
      if (TryGetInstance(out dynamic instance))
      {
        try { RunScript(_ctx, code, instance, component, dataAccess); }
        catch (Exception ex) { throw code.Throw(_ctx, ex); }
      }
      else code.Run(_ctx);
      #endregion

      // Convert Outputs & 'Unpack' Structures
      SetOutputs(component, _ctx, dataAccess);
    }

    public void AfterSolve(GH_Component component)
    {
      if (HasBuildError) return;
      #region {Execution|Profiling} Info
      if (TryGetInstance(out dynamic instance))
        instance.AfterRunScript();
      EndRunGroup();
      // Cleanup proxy
      _proxy = null;

      #endregion
    }

    public BoundingBox GetClipBox(GH_Component component)
    {
      BoundingBox output = BoundingBox.Empty;
      if (HasBuildError) return output;
      // The instance's clipping box is combined with the component's own box.
      if (TryGetInstance(out dynamic instance))
        output.Union(instance.ClippingBox);

      output.Union(component.GetClipBox());
      return output;
    }

    public void DrawWires(GH_Component component, IGH_PreviewArgs args)
    {
      if (HasBuildError) return;
      if (TryGetInstance(out dynamic instance))
        instance.DrawViewportWires(args);
      Grasshopper1Extensions_Component.DrawViewportWires(component, args);
    }

    public void DrawMeshes(GH_Component component, IGH_PreviewArgs args)
    {
      if (HasBuildError) return;
      if (TryGetInstance(out dynamic instance))
        instance.DrawViewportMeshes(args);
      Grasshopper1Extensions_Component.DrawViewportMeshes(component, args);
    }
    #endregion

    #region IScript Implementation
    public override Code CreateCode()
    {
      return PrepareCode(base.CreateCode());
    }

    public override Code CreateCode(Uri ownerUri)
    {
      return PrepareCode(base.CreateCode(ownerUri));
    }

    public override bool TryBuild(RunContext context, out Diagnosis diagnosis)
    {
      diagnosis = null;
      if (!TryGetCode(out var code)) return false;

      // A cached build is reused only while a cache object exists. After ExpireCache the code is
      // always rebuilt.
      if (code.IsCached(context) && _cache is not null) return true;

      if (!base.TryBuild(code, context, out diagnosis)) return false;

      if (GetInstanceInfo().HasInstance)
      {
        // Run once, without converting outputs, to capture the script instance
        var policy = context.Outputs.ConvertPolicy;
        // The capturing run turns output conversion off so the raw instance object is stored, and
        // the previous policy is restored afterwards.
        context.Outputs.ConvertPolicy = ConvertPolicy.None;

        bool ran = false;
        // ProfileContext and DebugContext are tested before RunContext, the type they are matched
        // as here, so the more specific run methods are chosen first.
        switch (context)
        {
          case ProfileContext profile:
            ran = code.TryProfile(profile, out diagnosis);
            break;
          case DebugContext debug:
            ran = code.TryDebug(debug, out diagnosis);
            break;
          case RunContext run:
            ran = code.TryRun(run, out diagnosis);
            break;
        }

        context.Outputs.ConvertPolicy = policy;
        if (ran && context.Outputs.TryGet(GH_SCRIPTINSTANCE_VAR, out object instance))
        {
          SetCache(new ScriptInstanceCache(code, instance, context.TargetFramework, context.BuildKind));
        }
        else
        {
          // If the instance could not be captured, an empty cache is stored and false is returned.
          // TryGetInstance then fails and the instance members are not called.
          SetCache(new ScriptInstanceCache(code, null, context.TargetFramework, context.BuildKind));
          return false;
        }
      }
      else
      {
        SetCache(new ScriptInstanceCache(code, null, context.TargetFramework, context.BuildKind));
      }

      return true;
    }

    public override void ExpireCache()
    {
      SetCache(null);
      base.ExpireCache();
    }

    #region Privates/Internals
    private void PrepareContext(GH_Component component, RunContext context)
    {
      context.Inputs.ConvertPolicy = MarshInputs ? ConvertPolicy.All : ConvertPolicy.Cast;
      context.Outputs.ConvertPolicy = MarshOutputs ? ConvertPolicy.All : ConvertPolicy.Cast;

      if (component.Attributes is IScriptAttribute script)
      {
        // During a solve where a context is reset or when loading when
        //   we do our runtime compilation, because our caching algorithm is
        //   making sure that we are as quick as possible
        context.ProgressReporter = new ScriptRestoreProgressReporter(script);
      }
    }

    public bool TryGetInstance(out object instance)
    {
      instance = null;

      var obj = this._cache?.CachedObject;
      if (obj is null) return false;

      instance = obj;
      return true;
    }

    private void PrepareConverters(GH_Component component, RunContext context, ProxyDocument proxy)
    {
      GuidMarshOut expands = null;
      GuidMarshOut collapses = null;
      var i = 0;
      foreach (var output in component.Params.Output)
      {
        var key = Outputs.ElementAt(i).Name;
        context.Outputs.Set(key);

        if (MarshGuids)
        {
          // set a converter for Grasshopper GUID Marshalling
          //   (we only enable the specifiers if they are enabled on the GH component),
          //   Note that this preemptive conversion is one way and must be notated as such.
          IParamValueConverter marshOut;
          // Converters are shared between outputs with the same expand setting. At most two
          // instances are created.
          if (Outputs.ElementAt(i).Expands ?? true) marshOut = expands ?? (expands = new GuidMarshOut(proxy, true));
          else marshOut = collapses ?? (collapses = new GuidMarshOut(proxy, false));

          context.Outputs.SetConverter(key, marshOut);
        }
        i++;
      }
    }

    private static Code PrepareCode(Code code)
    {
      code.References.Add(CompileReference.FromAssembly(typeof(System.Drawing.Color)));
      code.References.Add(CompileReference.FromAssembly(typeof(GH_ScriptInstance)));
      code.References.Add(CompileReference.FromAssembly(typeof(GH_ISerializable)));
      code.References.Add(CompileReference.FromAssembly(typeof(IScript)));
      code.References.Add(CompileReference.FromAssembly(typeof(IScriptObject)));
      code.References.Add(CompileReference.FromAssembly(typeof(Grasshopper1)));

      ICode icode = code;
      var languageSpec = icode.LanguageSpec;
      code.Text.TransformPolicy = TextTransformPolicy.Default;
      if (LanguageSpec.Python.Matches(languageSpec))
      {
        code.Text.Transformers.Support.Push(new GH_PYScriptSupportTransformer());
        code.Text.Transformers.Push(SourceGroup.Default, new GH_PYScriptTransformer());
        code.Text.Specifiers.Add(new GH_PYScriptRunMethodSpecifier());
        // Frame tracing is added only to the debug source group, and only for the pythonnet
        // runtime.
        if (PythonnetSpec.Matches(code.Language.Id))
          code.Text.Transformers.Push(SourceGroup.ScriptTrace, new GH_PYScriptTraceTransformer());
      }
      else if (LanguageSpec.CSharp.Matches(languageSpec))
      {
        code.Text.Transformers.Support.Push(new GH_CSScriptSupportTransformer());
        code.Text.Transformers.Push(SourceGroup.Default, new GH_CSScriptTransformer());
        code.Text.Specifiers.Add(new GH_CSScriptRunMethodSpecifier());
      }

      return code;
    }
    #endregion
    #endregion

    #region IScriptObject Implementation
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        SetCache(null);
        Libraries.Clear();
        References.Clear();
      }
      base.Dispose(disposing);
    }
    #endregion
  }
}
