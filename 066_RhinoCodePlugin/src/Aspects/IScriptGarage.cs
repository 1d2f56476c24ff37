using Rhino.Runtime.Code.Editor.Aspects;

namespace RhinoCodePlugin.Aspects;

/// <summary>
/// The scripts a garage holds: its own, and those open in the script editor.
/// </summary>
public interface IScriptGarage
{
  ICodesAspect? Scripts { get; set; }
  ICodesAspect? EditorScripts { get; set; }
}
