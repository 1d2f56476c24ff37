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

  /// <summary>The reference points into the storage at <paramref name="uri"/>.</summary>
  public bool References(Uri uri) => uri is not null && Uri is not null && Uri.Equals(uri);

  /// <summary>Whether the reference is at line <paramref name="lineNumber"/>.</summary>
  public bool References(int lineNumber) => Position.LineNumber == lineNumber;

  /// <summary>True when the frame is in the same code as this reference.</summary>
  public bool References(ExecFrame frame) => frame?.Reference is not null && References(frame.Reference.Uri);

  public override string ToString() => $"{Uri}:{Position}";
}
