// Stand-in for the host scripting core (Rhino.Runtime.Code): a position in a code's text at a location.
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Text;

namespace Rhino.Runtime.Code.Execution;

public sealed class CodeReference
{
  public static CodeReference Empty { get; } = new CodeReference(StorageExtensions.EmptyUri, TextPosition.None);

  public CodeReference(Uri uri, TextPosition position)
  {
    Uri = uri;
    Position = position;
  }

  public CodeReference(Uri uri, int lineNumber) : this(uri, new TextPosition(lineNumber)) { }

  public CodeReference(Uri uri, int lineNumber, int columnNumber) : this(uri, new TextPosition(lineNumber, columnNumber)) { }

  public Uri Uri { get; }
  public TextPosition Position { get; }

  public override string ToString() => $"{Uri}:{Position}";
}
