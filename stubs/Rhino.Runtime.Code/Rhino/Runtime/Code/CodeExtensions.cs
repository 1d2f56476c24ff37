// Stand-in for the host scripting core (Rhino.Runtime.Code): helpers of codes.

namespace Rhino.Runtime.Code;

public static class CodeExtensions
{
  public static bool HasParams(this ICode code) => code.Inputs.Any() || code.Outputs.Any();

  public static bool HasUri(this ICode code) => code?.Uri is { } uri && uri != Storage.StorageExtensions.EmptyUri;
  public static bool HasTitle(this ICode code) => !string.IsNullOrEmpty(code?.Title);

  public static bool EqualsUri(this ICode code, ICode other) => other is not null && code.HasUri() && other.HasUri() && code.Uri.Equals(other.Uri);
  public static bool EqualsTitle(this ICode code, ICode other) => other is not null && code.Title == other.Title;
  public static bool EqualsText(this ICode code, ICode other) => other is not null && code.Text == other.Text;

  /// <summary>The registered language of the code: its own, the one its spec names, or the one that claims its storage.</summary>
  public static bool TryGetLanguage(this ICode code, out ILanguage language)
  {
    language = null;
    if (code is Code live)
      language = live.Language;
    else if (RhinoCode.Languages.QueryRegistered().TryResolveLanguage(code, out var entry))
      language = entry.Language;
    return language is not null;
  }

  public static ILanguage GetLanguage(this ICode code)
    => code.TryGetLanguage(out var language) ? language : throw new LanguageMissingException(code.LanguageSpec);

  /// <summary>The code as a code of its language (created from it unless it is one).</summary>
  public static bool TryGetCode(this ICode code, out Code result)
  {
    result = code as Code;
    if (result is null && code.TryGetLanguage(out _))
    {
      try { result = code.CreateCode(); }
      catch (Exception) { result = null; }
    }
    return result is not null;
  }

  /// <summary>A code of the code's language made from it, with the id <paramref name="id"/>.</summary>
  public static Code CreateCode(this ICode code, Guid id)
  {
    var result = code.CreateCode();
    result.Id = id;
    return result;
  }

  /// <summary>The code's language can run it.</summary>
  public static bool IsExecutable(this ICode code) => code.TryGetLanguage(out var language) && language.Capabilities.CanExecute;
}
