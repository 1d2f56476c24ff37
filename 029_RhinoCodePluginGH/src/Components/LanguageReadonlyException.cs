/*
 * Signals an attempt to change the language of a component whose language is fixed.
 */
using Rhino.Runtime.Code.Languages;

namespace RhinoCodePluginGH.Components;

public sealed class LanguageReadonlyException : LanguageException
{
  public LanguageReadonlyException( LanguageSpec languageSpec ) :
    base($"Component language \"{languageSpec}\" is readonly") { }
}
