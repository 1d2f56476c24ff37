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
  public sealed partial class Grasshopper1Script
  {
    // The names and texts the script component's scripts are written with: the inputs a script gets for the
    // legacy document (ghdoc) and its environment (ghenv), the variable a Python script instance is handed back in,
    // and the plainest C# script instance template (its usings, class and comment).
    public const string DOCUMENT_PARAM_NAME = "ghdoc";
    public const string ENVIRON_PARAM_NAME = "ghenv";
    public const string GH_SCRIPTINSTANCE_VAR = "__ghscript_instance__";
    const string GH_SCRIPTINSTANCE_OUTPARAM = "ref";
    const int RUNSCRIPT_MAX_WIDTH = 80;
    const string OUTPUT_MISMATCH_ERROR = "The script returned another number of outputs than the component has";

    const string USINGS =
      "using System;\nusing System.Collections;\nusing System.Collections.Generic;\nusing System.Drawing;\n\n" +
      "using Rhino;\nusing Rhino.Geometry;\n\n" +
      "using Grasshopper;\nusing Grasshopper.Kernel;\nusing Grasshopper.Kernel.Data;\nusing Grasshopper.Kernel.Types;\n";

    const string SCRIPTINSTANCE = "public class Script_Instance : GH_ScriptInstance\n{\n}\n";

    const string SCRIPTINSTANCE_COMMENTS = "// Grasshopper Script Instance";

    public sealed partial class ScriptInstanceInfo
    {
      readonly string _textSignature;

      ScriptInstanceInfo() { }

      public ScriptInstanceInfo(ICode code, bool hasInstance, bool hasSolveOverrides, bool hasPreviewOverrides, ScriptModeTransition transition)
      {
        _textSignature = GetSignature(code);
        HasInstance = hasInstance;
        HasSolveOverrides = hasSolveOverrides;
        HasPreviewOverrides = hasPreviewOverrides;
        ModeTransition = transition;
      }
    }
  }
}
