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
    private sealed partial class GH_PYScriptInstanceTransformer
    {
      /// <summary>
      /// A plain Python script becomes a script instance (a class of the script's main scope, as ToScriptInstance
      /// writes it), indented as the script is; text that already has an instance class is left as it is.
      /// </summary>
      public override bool Transform(BuildContext context, ICode code, string text, out string xformedText)
      {
        xformedText = null;
        if (GH_PYScriptTransformer.InstanceFinder.IsMatch(text))
          return false;

        xformedText = ToScriptInstance(code, text, text.GetIndentation(), _marshInputs);
        return true;
      }
    }
  }
}
