using System;
using System.Collections;
using System.Collections.Generic;

using Rhino;
using Rhino.Geometry;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

//<Custom using>
/*{CustomUsingContent}*/
//</Custom using>

/// <summary>
/// This class will be instantiated on demand by the Script component.
/// </summary>
public class Script_Instance : GH_ScriptInstance
{
  #region Utility functions
  /// <summary>Print a String to the [Out] Parameter of the Script component.</summary>
  private void Print(string text) { }
  /// <summary>Print a formatted String to the [Out] Parameter of the Script component.</summary>
  private void Print(string format, params object[] args) { }
  #endregion

  #region Members
  /// <summary>Gets the current Rhino document.</summary>
  private RhinoDoc RhinoDocument;
  /// <summary>Gets the Grasshopper document that owns this script.</summary>
  private GH_Document GrasshopperDocument;
  /// <summary>Gets the Grasshopper script component that owns this script.</summary>
  private IGH_Component Component;
  /// <summary>Gets the current iteration count. The first call to RunScript() is associated with Iteration == 0.</summary>
  private int Iteration;
  #endregion

  private void RunScript(/*{RunScriptArguments}*/)
  {
//<RunScript>
/*{RunScriptContent}*/
//</RunScript>
  }

//<Custom additional code>
/*{AdditionalContent}*/
//</Custom additional code>
}
