/*
 * Declares, inside the generic script component, a private set of named archive versions for its
 * (de)serialization region, backed by int values in declaration order.
 */
using System.IO.Compression;
using System.Reflection;

using Microsoft.CSharp.RuntimeBinder;
using Binder = Microsoft.CSharp.RuntimeBinder.Binder;

using Eto.Forms;

using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Parameters;

using Rhino;
using Rhino.Commands;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Text;

using RhinoCodePlatform.GH;
using RhinoCodePlatform.GH.Context;
using RhinoCodePlatform.GH1.IO;

using RhinoCodePluginGH.Parameters;

namespace RhinoCodePluginGH.Components
{
  public abstract partial class BaseScriptComponent<TScriptParam, TLibraryParam> :
    GH_Component,

    // ScriptComponent interface, context provider
    IScriptComponent,

    // IScript*/ interface container, context provider
    IScriptObject,
    IScriptAttribute,
    IScriptCommand,

    // Grasshopper variable parameter component
    IGH_VariableParameterComponent
    where TScriptParam : BaseScriptParam, new()
    where TLibraryParam : BaseScriptLibraryParam, new()
  {
    #region (de)serialization
    /// <summary>
    /// Values are implicit and start at zero, so ReleaseEight is 0 and ReleaseEightPointEight is 3;
    /// inserting or reordering a member changes the number of every member after it.
    /// </summary>
    private enum ArchiveVersion : int
    {
      ReleaseEight,
      ReleaseEightPointSix,
      ReleaseEightPointSeven,
      ReleaseEightPointEight
    }
    #endregion
  }
}
