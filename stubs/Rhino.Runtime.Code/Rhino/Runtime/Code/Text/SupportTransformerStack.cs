// Stand-in for the host scripting core (Rhino.Runtime.Code): the editor-support transformers of a code's text.

namespace Rhino.Runtime.Code.Text;

public sealed class SupportTransformerStack
{
  readonly List<ISupportTextTransformer> m_transformers = new List<ISupportTextTransformer>();

  public void Push(ISupportTextTransformer transformer) => m_transformers.Add(transformer);

  /// <summary>Applies the transformers in order; false when none transformed the text.</summary>
  public bool Transform(ICode code, string text, int position, out string transformedText, out int transformedPosition)
  {
    bool any = false;
    transformedText = text;
    transformedPosition = position;
    foreach (var transformer in m_transformers)
    {
      if (transformer.Transform(code, transformedText, transformedPosition, out var t, out var p))
      {
        transformedText = t;
        transformedPosition = p;
        any = true;
      }
    }
    return any;
  }
}
