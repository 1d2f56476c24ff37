using Rhino.Runtime.Code;
using RhinoCodePlatform.GH;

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
