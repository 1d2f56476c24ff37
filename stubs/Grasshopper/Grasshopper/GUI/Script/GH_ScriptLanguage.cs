// Stand-in for the older node editor's SDK: the language of a script component's editor.
namespace Grasshopper.GUI.Script
{
  public enum GH_ScriptLanguage
  {
    Unknown,
    CSharp,
  }
}
