// Stand-in for NHyphenator: the loader of the patterns embedded in the library. The stand-in has no
// pattern files; it keeps the language that was asked for.
namespace NHyphenator.Loaders
{
  public class ResourceHyphenatePatternsLoader
  {
    public ResourceHyphenatePatternsLoader(HyphenatePatternsLanguage language)
    {
      Language = language;
    }

    public HyphenatePatternsLanguage Language { get; }
  }
}
