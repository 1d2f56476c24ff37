// Stand-in for the host scripting core (Rhino.Runtime.Code): a stream the editor's terminal shows; bytes written are kept as text and handed to Write(string).

namespace Rhino.Runtime.Code.Editing;

public class EditorStream : MemoryStream
{
  protected readonly bool m_platformWrite;
  protected readonly bool m_errorStream;

  public EditorStream(bool platformWrite, bool errorStream)
  {
    m_platformWrite = platformWrite;
    m_errorStream = errorStream;
  }

  public Encoding TextEncoding { get; } = new UTF8Encoding(false);

  public override void Write(byte[] buffer, int offset, int count)
  {
    base.Write(buffer, offset, count);
    Write(TextEncoding.GetString(buffer, offset, count));
  }

  /// <summary>Called with each piece of text written; the platform's console gets it too when asked for.</summary>
  protected virtual void Write(string text)
  {
    if (!m_platformWrite) return;
    if (m_errorStream) Console.Error.Write(text);
    else Console.Write(text);
  }

  /// <summary>The text written since the last reset.</summary>
  protected string GetContents() => Length > 0 ? TextEncoding.GetString(GetBuffer(), 0, (int)Length) : string.Empty;

  /// <summary>Forgets the text written so far.</summary>
  public virtual void Reset() => SetLength(0);
}
