// Stand-in for the host scripting core (Rhino.Runtime.Code): CodeSpecifier<T>, a code specifier that parses a code.

namespace Rhino.Runtime.Code.Text;

public abstract class CodeSpecifier<T> : ICodeSpecifier<T>
{
  protected readonly T m_notSpecified;

  protected CodeSpecifier(T notSpecified) { m_notSpecified = notSpecified; }

  public T Specify(ICode code) => code is null ? m_notSpecified : Parse(code);

  protected abstract T Parse(ICode code);
}
