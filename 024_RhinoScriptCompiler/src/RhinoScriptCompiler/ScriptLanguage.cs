/*
 * Enumerates script languages, with Unset as the zero default value.
 */
namespace RhinoScriptCompiler
{
  enum ScriptLanguage : int
  {
    Unset = 0,
    RhinoScript = 1,
    RhinoPython = 2,
    Grasshopper = 3
  }

}
