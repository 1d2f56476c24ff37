// Stand-in for the host scripting core (Rhino.Runtime.Code): PythonLangugeSupport<TCode>, base of the python languages' editor support: completes members by evaluating expressions.
using Rhino.Runtime.Code.Servers;

namespace Rhino.Runtime.Code.Runtime;

public abstract class PythonLangugeSupport<TCode> : LanguageSupport<TCode> where TCode : Code
{
  protected PythonLangugeSupport() : this(new PythonLanguageSupportConfigs()) { }

  protected PythonLangugeSupport(PythonLanguageSupportConfigs configs) { Configs = configs; }

  public PythonLanguageSupportConfigs Configs { get; }

  protected virtual bool TryEvaluate<T>(SupportRequest request, TCode code, string text, string token, out T value)
  {
    value = default;
    return false;
  }

  protected virtual bool TryEvaluate<T>(SupportRequest request, TCode code, string text, string token, out IEnumerable<T> values)
  {
    values = null;
    return false;
  }

  /// <summary>
  /// Finds the call whose arguments hold <paramref name="position"/>: the index of the last character
  /// of the called name, and the index of the argument at the position.
  /// </summary>
  protected static bool TryGetFunctionArgument(string text, int position, out int tokenIndex, out int paramIndex)
  {
    tokenIndex = -1;
    paramIndex = 0;
    int depth = 0;
    for (int i = Math.Min(position, text.Length) - 1; i >= 0; i--)
    {
      char c = text[i];
      if (c == '\n') return false;
      if (c == ')' || c == ']' || c == '}') depth++;
      else if (c == '[' || c == '{') depth--;
      else if (c == '(')
      {
        if (depth == 0)
        {
          tokenIndex = i - 1;
          return tokenIndex >= 0;
        }
        depth--;
      }
      else if (c == ',' && depth == 0) paramIndex++;
    }
    return false;
  }

  /// <summary>
  /// The dotted name that ends before <paramref name="index"/>, and the lines above its line (the
  /// source to run before the name is evaluated).
  /// </summary>
  protected static bool TryCreateEvaluateSource(string text, int index, out string evalToken, out string pyCode)
  {
    evalToken = null;
    pyCode = null;
    int end = Math.Min(index, text.Length);
    int start = end;
    while (start > 0 && (char.IsLetterOrDigit(text[start - 1]) || text[start - 1] == '_' || text[start - 1] == '.'))
      start--;
    if (start == end) return false;
    evalToken = text.Substring(start, end - start).Trim('.');
    int lineStart = text.LastIndexOf('\n', Math.Max(0, start - 1));
    pyCode = lineStart < 0 ? string.Empty : text.Substring(0, lineStart + 1);
    return evalToken.Length > 0;
  }

  /// <summary>Completes the public members of a .NET object.</summary>
  protected virtual IEnumerable<CompletionInfo> CompleteMembers(SupportRequest request, TCode code, object obj)
    => obj is null
       ? Enumerable.Empty<CompletionInfo>()
       : obj.GetType().GetMembers().Select(m => m.Name).Distinct().Select(n => new CompletionInfo(n, CompletionKind.Variable));
}
