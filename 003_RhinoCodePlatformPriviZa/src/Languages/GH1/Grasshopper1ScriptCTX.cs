/*
 * Runs an embedded Grasshopper document as the body of a host component. Reading restores the
 * archive, extracts the inner document into `_doc` and turns its context parameters into the
 * script's inputs and outputs. The host then calls `Prepare` and `AddedToDocument`, builds its
 * parameters through the register methods, and calls `BeforeSolve` and `Solve`. `Solve` copies
 * host data in, solves the inner document, copies results out and forwards inner errors. The
 * preview methods draw the visible inner objects unless the document is locked, and `Dispose`
 * releases `_doc`, which every member treats as possibly null.
 */
using System;
using System.Linq;

using GH_IO.Serialization;

using Grasshopper;
using Grasshopper.Kernel;

using Rhino;
using Rhino.Geometry;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Serialization;

using RhinoCodePlatform.GH;
using RhinoCodePlatform.GH.Context;
using RhinoCodePlatform.GH1;
using RhinoCodePlatform.PriviZa.Languages.GH1.Attributes;
using RhinoCodePlatform.PriviZa.Languages.GH1.Params;

using Script = RhinoCodePlatform.GH1.ScriptTemplateCTX;

namespace RhinoCodePlatform.PriviZa.Languages.GH1;

/// <inheritdoc cref="Grasshopper1Script"/>
/// <inheritdoc cref="IGrasshopper1Script"/>
public sealed class Grasshopper1ScriptCTX : Script, IGrasshopper1Script, IGH_ContextualComponent
{
  /// <summary>
  /// The extracted inner document; it stays null if extraction never ran, and each member checks
  /// for that before using it.
  /// </summary>
  GH_Document _doc;
  /// <summary>
  /// Holds the preview mode saved when `Hidden` is set true, so that setting it false can restore
  /// it; the constructor starts it as `Shaded`.
  /// </summary>
  GH_PreviewMode _docPreviewMode;

  #region static methods

  /// <summary>
  /// Returns true only when both `Read` and extraction succeed; on any exception the error is
  /// logged and `script` stays null.
  /// </summary>
  public static bool TryReadScript(IReader reader, out IGrasshopper1Script script)
  {
    script = null;

    try
    {
      Grasshopper1ScriptCTX template = new Grasshopper1ScriptCTX();
      template.Read(reader);
      // Must come after `Read`, because extraction reads `m_archive`, which `Read` fills.
      template.ExtractDocument();
      script = template;
      return true;
    }
    catch (Exception e)
    {
      RhinoCode.Logger.Error($"Error deserializing {typeof(Grasshopper1ScriptCTX)} | {e}");                
    }

    return false;
  }

  private void ExtractDocument()
  {
    // headless or currently loading plugins
    bool isLoading = RhinoApp.IsRunningHeadless || Grasshopper1.IsLoadingPlugins;
    // extract document
    _doc = Grasshopper1.ExtractDocument(m_archive,null, isLoading);
    
    // inputs and outputs
    GH_ScriptParamCTX[] inputs = Grasshopper1.GetInputs(_doc).ToArray();
    GH_ScriptParamCTX[] outputs = Grasshopper1.GetOutputs(_doc).ToArray();
    ScriptParam[] scriptInputs = inputs;
    // `SetInputs` and `SetOutputs` later cast each element back to `GH_ScriptParamCTX`, which
    // holds because both arrays are built only from context parameters here.
    SetInputsArray(scriptInputs);
    scriptInputs = outputs;
    SetOutputsArray(scriptInputs);
  }

  #endregion
  
  #region properties

  public bool Locked
  {
    get
    {
      // A missing document counts as locked, so `GetClipBox` and the draw methods do nothing.
      return _doc is null || GH_DocumentContext.Lock == _doc.Context;
    }
    set
    {
      if (_doc is null)
        return;

      _doc.Context = value ? GH_DocumentContext.Lock : GH_DocumentContext.Unlock;
    }
  }
  
  /// <summary>
  /// Component visibility, sets PreviewMode to none. 
  /// </summary>
  public bool Hidden
  {
    get
    {
      // A missing document counts as hidden; setting the property does nothing in that case.
      return _doc is null || GH_PreviewMode.Disabled == _doc.PreviewMode;
    }
    set
    {
      if (_doc is null)
        return;

      if (value)
      {
        _docPreviewMode = _doc.PreviewMode;
        _doc.PreviewMode = GH_PreviewMode.Disabled;
        return;
      }

      // If `Hidden` was never set true, this restores the `Shaded` default from the constructor.
      _doc.PreviewMode = _docPreviewMode;
    }
  }

  #endregion
  
  #region overrides

  [DataConstructor]
  private Grasshopper1ScriptCTX()
  {
    _docPreviewMode = GH_PreviewMode.Shaded;
  }

  /// <summary>
  /// The inner document is left disabled so that it only solves inside `Solve`, which enables it
  /// just for that one solution.
  /// </summary>
  public void Prepare()
  {
    if (_doc is not null)
    {
      // initialize the contextual document
      _doc.Enabled = false;
      _doc.Nested = true; // hides user interface
      _doc.DeselectAll();
    }
  }
  
  public void AddedToDocument(GH_Component component, GH_Document document)
  {
    if (_doc is null)
      return;

    // ownership
    _doc.Owner = component as IGH_DocumentOwner;
    // The inner preview mode copies the host document's mode at the moment the component is added.
    _doc.PreviewMode = document.PreviewMode;
  }

  public void RemovedFromDocument(GH_Component component, GH_Document document)
  {
    if (_doc is null)
      return;

    // can toggle inner document freely
    _doc.Context = GH_DocumentContext.Loaded;
    // update ownership
    _doc.Owner = null;
    _doc.Nested = false; // show user interface
  }

  public void CreateAttributes(GH_Component component)
  {
    component.Attributes = new GH_ScriptComponentAttributes_Contextual(component);
    // Runs after the attributes are replaced, so the host's parameters are re-associated with the
    // new attributes.
    component.Params.RepairParamAssociations();
  }

  /// <summary>
  /// A parameter whose target cannot be found still gets registered, with only an error added. This
  /// keeps host input i paired with element i of `Inputs`, which `SetInputs` relies on. Tree access
  /// passes whole data trees through unchanged.
  /// </summary>
  public void RegisterInputs(GH_Component component)
  {
    bool missingContext = _doc is null;

    foreach (GH_ScriptParamCTX p in Inputs.OfType<GH_ScriptParamCTX>())
    {
      if (missingContext || !p.TryFindTarget(_doc))
      {
        component.AddRuntimeMessage(
          GH_RuntimeMessageLevel.Error,
          $"Can not find associated context parameter for input \"{p.Name}\""
        );
      }
      
      IGH_Param param = p.CreateParameter(GH_ParameterSide.Input);
      param.Access = GH_ParamAccess.tree;
      component.Params.RegisterInputParam(param);
    }
  }

  /// <summary>
  /// Works the same way as `RegisterInputs`, keeping host outputs index-aligned with `Outputs` for
  /// `SetOutputs`.
  /// </summary>
  public void RegisterOutputs(GH_Component component)
  {
    bool missingContext = _doc is null;
    
    foreach (GH_ScriptParamCTX p in Outputs.OfType<GH_ScriptParamCTX>())
    {
      if (missingContext || !p.TryFindTarget(_doc))
      {
        component.AddRuntimeMessage(
          GH_RuntimeMessageLevel.Error,
          $"Can not find associated context parameter for output \"{p.Name}\""
        );
      }

      IGH_Param param = p.CreateParameter(GH_ParameterSide.Output);
      param.Access = GH_ParamAccess.tree;
      component.Params.RegisterOutputParam(param);
    }
  }

  public void BeforeSolve(GH_Component component)
  {
    if (!TryEnsureDoc(component))
      return;

    // The cast relies on `CreateAttributes` having installed the contextual attributes on this
    // component.
    GH_ScriptComponentAttributes_Contextual attributes = (GH_ScriptComponentAttributes_Contextual)component.Attributes;
    foreach (IScriptObject o in _doc.Objects.OfType<IScriptObject>())
    {
      // The cast assumes every `IScriptObject` in the inner document is a `GH_Component`.
      GH_Component documentObject = (GH_Component)o;
      // capture attributes
      documentObject.Attributes = attributes.CreateCaptureAttributes(documentObject);
    }
  }

  /// <summary>
  /// The order matters: inputs must be written before the inner solve, outputs read after it, and
  /// inner errors collected last.
  /// </summary>
  public void Solve(GH_Component component, IGH_DataAccess dataAccess)
  {
    if (!TryEnsureDoc(component))
      return;

    SetInputs(component, dataAccess);

    _doc.Enabled = true;
    _doc.NewSolution(false, GH_SolutionMode.Silent);
    _doc.Enabled = false;
    
    SetOutputs(component, dataAccess);

    ReportErrors(component);
  }

  public void AfterSolve(GH_Component component) { /* NO-OP */ }

  public BoundingBox GetClipBox(GH_Component component)
  {
    // The result is the union of the clipping boxes of every non-hidden preview object; a locked
    // or missing document gives an empty box.
    if (Locked)
    {
      return BoundingBox.Empty;
    }
    
    if (_doc is null)
    {
      return BoundingBox.Empty;
    }

    BoundingBox bbox = BoundingBox.Empty;

    var objects = _doc.Objects
      .OfType<IGH_PreviewObject>()
      .Where(po => !po.Hidden);

    foreach (IGH_PreviewObject p in objects)
    {
      bbox.Union(p.ClippingBox);
    }

    return bbox;
  }
  
  public void DrawWires(GH_Component component, IGH_PreviewArgs args)
  {
    if (Locked)
    {
      return;
    }
    
    if (_doc is null)
    {
      return;
    }

    var objects = _doc.Objects
      .OfType<IGH_PreviewObject>()
      .Where(po => !po.Hidden);

    foreach (IGH_PreviewObject pObject in objects)
    {
      pObject.DrawViewportWires(args);
    }
  }

  public void DrawMeshes(GH_Component component, IGH_PreviewArgs args)
  { 
    if (Locked)
    {
      return;
    }
    
    if (_doc is null)
    {
      return;
    }

    var objects = _doc.Objects
      .OfType<IGH_PreviewObject>()
      .Where(po => !po.Hidden);
    
    foreach (IGH_PreviewObject pObject in objects)
    {
      pObject.DrawViewportMeshes(args);
    }
  }

  protected override void Dispose(bool disposing)
  {
    if (disposing)
    {
      _doc?.Dispose();
      _doc = null;

      // Redraws the active Rhino views so that the previews of the disposed inner document
      // disappear.
      Instances.ActiveRhinoDoc?.Views.Redraw();
    }
    
    base.Dispose(disposing);
  }

  #endregion
  
  #region IGH_ContextualComponent

  GH_Archive IGH_ContextualComponent.Archive => m_archive;

  #endregion
  
  #region helpers

  /// <summary>
  /// Adds one error per missing plugin, using the plugin name or its Id when the name is blank,
  /// with the version in parentheses when present. It returns false when there is no document or
  /// when the component already carries any error, including those added by the register methods.
  /// </summary>
  private bool TryEnsureDoc(GH_Component component)
  {
    // document exists
    bool hasDoc = _doc is not null;
    // report missing
    if (hasDoc)
    {
      foreach (var missing in Grasshopper1.GetMissingPlugins(_doc))
      {
        // For example, a missing plugin named `Foo` with version `1.0` produces "Missing Plugin:
        // Foo (1.0)".
        string name = string.IsNullOrWhiteSpace(missing.Name)
          ? missing.Id.ToString()
          : missing.Name;
        string version = string.IsNullOrWhiteSpace(missing.Version)
          ? string.Empty
          : $" ({missing.Version})";

        component.AddRuntimeMessage
        (
          GH_RuntimeMessageLevel.Error,
          $"Missing Plugin: {name}{version}"
        );
      }
    }

    // should solve
    return hasDoc && !component.RuntimeMessages(GH_RuntimeMessageLevel.Error).Any();
  }
  
  private void SetInputs(GH_Component component, IGH_DataAccess dataAccess)
  {
    // Loops over the host's parameter count and maps index i to element i of `Inputs`, so both
    // counts must match.
    int count = component.Params.Input.Count;
    for (int i = 0; i < count; i++)
    {
      GH_ScriptParamCTX p = (GH_ScriptParamCTX)Inputs.ElementAt(i);
      p.SetFrom(component, dataAccess, i);
    }
  }

  private void SetOutputs(GH_Component component, IGH_DataAccess dataAccess)
  {
    // Loops over the host's parameter count and maps index i to element i of `Outputs`, so both
    // counts must match.
    int count = component.Params.Output.Count;
    for (int i = 0; i < count; i++)
    {
      GH_ScriptParamCTX p = (GH_ScriptParamCTX)Outputs.ElementAt(i);
      p.SetTo(component, dataAccess, i);
    }
  }
  
  private void ReportErrors(GH_Component component)
  {
    foreach (IGH_ActiveObject active in _doc.Objects.OfType<IGH_ActiveObject>())
    {
      var messages = active.RuntimeMessages(GH_RuntimeMessageLevel.Error);
      foreach (string message in messages)
      {
        // Each inner error is forwarded with the name and instance id of the object that raised
        // it.
        string error = $"{message}: component \"{active.Name}\" ({active.InstanceGuid})";
        component.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, error);
      }
    }
  }

  #endregion
}
