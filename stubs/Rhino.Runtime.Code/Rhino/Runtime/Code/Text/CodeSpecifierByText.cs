// Stand-in for the host scripting core (Rhino.Runtime.Code): CodeSpecifierByText<T>, a code specifier that parses the first lines of a code's text.

namespace Rhino.Runtime.Code.Text;

public abstract class CodeSpecifierByText<T> : ICodeSpecifier<T>
{
  protected readonly T m_notSpecified;
  protected readonly int m_maxlines;

  protected CodeSpecifierByText(T notSpecified, int maxLines = 100)
  {
    m_notSpecified = notSpecified;
    m_maxlines = maxLines;
  }

  public T Specify(ICode code) => code is null ? m_notSpecified : Parse(code);

  protected abstract T Parse(ICode code);
}
