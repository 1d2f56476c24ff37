/*
 * Enumerates text tags; None is zero and the others count upward from one.
 */
namespace RhinoScriptCompiler
{
  enum Tag : int
  {
    None = 0,
    Comment,
    Emphasis,
    Mnemonic,
    Success,
    Warning,
    Error
  }
}
