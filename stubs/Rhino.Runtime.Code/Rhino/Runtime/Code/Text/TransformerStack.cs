// Stand-in for the host scripting core (Rhino.Runtime.Code): the text transformers of a code, the last pushed applied first for a build, with position conversion back.
using Rhino.Runtime.Code.Diagnostics;

namespace Rhino.Runtime.Code.Text;

public sealed class TransformerStack
{
  readonly List<(SourceGroup Group, ITextTransformer Transformer)> m_transformers = new List<(SourceGroup, ITextTransformer)>();
  readonly List<ITextTransformer> m_applied = new List<ITextTransformer>();

  public SupportTransformerStack Support { get; } = new SupportTransformerStack();

  public void Push(SourceGroup group, ITextTransformer transformer) => m_transformers.Insert(0, (group, transformer));

  static bool Applies(SourceGroup group, BuildKind kind)
    => group != SourceGroup.ScriptTrace || kind != BuildKind.Run;

  /// <summary>The transformers a build of <paramref name="kind"/> applies, in order.</summary>
  public IEnumerable<ITextTransformer> OfSource(BuildKind kind)
    => m_transformers.Where(t => Applies(t.Group, kind)).Select(t => t.Transformer).ToArray();

  /// <summary>Applies the transformers of the context's build kind in order.</summary>
  public bool Transform(BuildContext context, ICode code, string text, out string transformedText)
  {
    m_applied.Clear();
    transformedText = text;
    foreach (var transformer in OfSource(context.BuildKind))
    {
      if (transformer.Transform(context, code, transformedText, out var t))
      {
        transformedText = t;
        m_applied.Add(transformer);
      }
    }
    return m_applied.Count > 0;
  }

  IEnumerable<ITextTransformer> Converters(IEnumerable<ITextTransformer> transformers)
    => transformers.Where(m_applied.Contains).Reverse();

  TextPosition Convert(IEnumerable<ITextTransformer> transformers, TextPosition position)
  {
    foreach (var transformer in Converters(transformers))
      if (transformer.PositionConverter is { } converter)
        position = converter.Convert(position);
    return position;
  }

  /// <summary>Maps a position of the last transformed text back to the code's text.</summary>
  public TextPosition ConvertPosition(BuildKind kind, TextPosition position) => Convert(OfSource(kind), position);

  public TextPosition ConvertPosition(SourceGroup group, TextPosition position)
    => Convert(m_transformers.Where(t => group == SourceGroup.Modified || t.Group == group).Select(t => t.Transformer), position);

  /// <summary>The diagnostics with their positions mapped back to the code's text.</summary>
  public IEnumerable<Diagnostic> ConvertPositions(BuildKind kind, IEnumerable<Diagnostic> diagnostics)
    => (diagnostics ?? Enumerable.Empty<Diagnostic>()).Select(d =>
         d.HasReference ? d.WithReference(new CodeReference(d.Reference.Uri, ConvertPosition(kind, d.Reference.Position))) : d);
}
