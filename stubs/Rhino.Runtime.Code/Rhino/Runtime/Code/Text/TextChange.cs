// Stand-in for the host scripting core (Rhino.Runtime.Code): what setting a code's text did: whether the text kept differs
// from the text given (the container transformed it).

namespace Rhino.Runtime.Code.Text;

public readonly struct TextChange
{
  public TextChange(bool transformed) { Transformed = transformed; }

  public bool Transformed { get; }

  /// <summary>True when the text was set (the container keeps every text it is given).</summary>
  public bool Success => true;
}
