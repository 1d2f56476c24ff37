/*
 * Enumerates command kinds, each with an explicit integer value from zero.
 */
namespace RhinoScriptCompiler
{
  enum CommandType : int
  {
    Unset = 0,
    Normal = 1,
    Hidden = 2,
    Library = 3,
    Transparent = 4,
    TransparentAndHidden = 5,
  }
}
