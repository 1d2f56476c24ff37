using System;
using System.Collections.Generic;

using Grasshopper.Kernel;

using Rhino.Geometry;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Serialization;

using RhinoCodePlatform.GH1;

namespace RhinoCodePlatform.PriviZa.Languages.GH1;

/// <summary>
/// The script of an older-editor script component (a plain script or a contextual one): it sets the component's
/// parameters and attributes up and runs each step of the component's solution.
/// </summary>
[DataSerializer(typeof(Grasshopper1ScriptSerializer))]
public interface IGrasshopper1Script : IScriptArchive, ICode, IDisposable
{
  ICollection<CompileReference> References { get; set; }
  ICollection<ILanguageLibrary> Libraries { get; set; }
  string LibraryBuildPath { get; set; }

  void Prepare();
  void CreateAttributes(GH_Component component);
  void RegisterInputs(GH_Component component);
  void RegisterOutputs(GH_Component component);
  void AddedToDocument(GH_Component component, GH_Document document);
  void RemovedFromDocument(GH_Component component, GH_Document document);
  void BeforeSolve(GH_Component component);
  void Solve(GH_Component component, IGH_DataAccess dataAccess);
  void AfterSolve(GH_Component component);
  BoundingBox GetClipBox(GH_Component component);
  void DrawWires(GH_Component component, IGH_PreviewArgs args);
  void DrawMeshes(GH_Component component, IGH_PreviewArgs args);
}
