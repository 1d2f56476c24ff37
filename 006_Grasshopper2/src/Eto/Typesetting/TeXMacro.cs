namespace Eto.Typesetting;

/// <summary>
/// These are macros related to the pretty-printing, styling context and 
/// fragment introduction/completion.
/// </summary>
internal enum TeXMacro
{
  /// <summary>
  /// None marks the absence of a macro.
  /// </summary>
  None,

  Text,

  Code,

  Math,

  Sub,

  Super,

  Emph,

  Bold,
  
  Colour,
}
