// Stand-in for the host SDK: Rhino.FileIO.TextLog, a text log that SDK functions write messages into.
using System.Text;

namespace Rhino.FileIO
{
  public class TextLog
  {
    readonly StringBuilder m_text = new StringBuilder();

    public TextLog() { }

    public void Print(string text) => m_text.Append(text);

    public override string ToString() => m_text.ToString();
  }
}
