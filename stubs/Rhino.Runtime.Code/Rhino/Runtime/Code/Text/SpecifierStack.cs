// Stand-in for the host scripting core (Rhino.Runtime.Code): the specifiers a language adds to a code's text; each reads
// one kind of thing the text specifies (the last one added for a kind answers).

namespace Rhino.Runtime.Code.Text;

public sealed class SpecifierStack
{
  readonly Code m_code;
  readonly List<object> m_specifiers = new List<object>();

  public SpecifierStack(Code code) { m_code = code; }

  public void Add<T>(ICodeSpecifier<T> specifier) => m_specifiers.Add(specifier);

  /// <summary>What the text specifies of <typeparamref name="T"/>; false when no specifier reads it.</summary>
  public bool TrySpecify<T>(out T result)
  {
    if (m_specifiers.OfType<ICodeSpecifier<T>>().LastOrDefault() is { } specifier)
    {
      result = specifier.Specify(m_code);
      return true;
    }
    result = default;
    return false;
  }
}
