// Stand-in for the host scripting core (Rhino.Runtime.Code): a source text given to a compiler, with its path.

namespace Rhino.Runtime.Code.Execution;

public sealed class CompileSource
{
  public CompileSource(string text) : this(text, string.Empty) { }

  public CompileSource(string text, string path)
  {
    Text = text ?? string.Empty;
    Path = path ?? string.Empty;
  }

  public CompileSource(string text, Uri uri) : this(text, uri?.ToString()) { }

  public string Text { get; }
  public string Path { get; }
}
