// Stand-in for the host scripting core (Rhino.Runtime.Code): the text of a code, with its transformers and what its lines specify.
using Rhino.Runtime.Code.Environments;

namespace Rhino.Runtime.Code.Text;

public class TextContainer
{
  string m_text = string.Empty;
  readonly PackageSpecifierByText m_packageSpecifier;

  public TextContainer(Code code) : this(code, null) { }

  public TextContainer(Code code, PackageSpecifierByText packageSpecifier)
  {
    Code = code;
    m_packageSpecifier = packageSpecifier;
  }

  public Code Code { get; }
  bool m_readOnly;

  public bool IsReadOnly
  {
    get => m_readOnly;
    set
    {
      if (m_readOnly == value) return;
      m_readOnly = value;
      ReadOnlySet?.Invoke(Code, new Code.TextReadOnlySetEventArgs(value));
    }
  }

  /// <summary>Raised when the text is set.</summary>
  public event Action<Code, Code.TextChangedArgs> Changed;

  /// <summary>Raised when <see cref="IsReadOnly"/> changes.</summary>
  public event Action<Code, Code.TextReadOnlySetEventArgs> ReadOnlySet;
  public TransformerStack Transformers { get; } = new TransformerStack();

  /// <summary>Whether the core transforms the text on its own (the stand-in never does; the transformers run for a build).</summary>
  public TextTransformPolicy TransformPolicy { get; set; }

  /// <summary>Sets the text to what <paramref name="transformer"/> makes of it; false when it changes nothing.</summary>
  public bool Transform(ITextTransformer transformer)
  {
    if (!transformer.Transform(new BuildContext(), Code, m_text, out var transformed))
      return false;
    Set(transformed);
    return true;
  }

  /// <summary>What the text specifies, read by the specifiers a language adds (e.g. a script's inputs and outputs).</summary>
  public SpecifierStack Specifiers => m_specifiers ??= new SpecifierStack(Code);
  SpecifierStack m_specifiers;

  /// <summary>The sources the text can refer to (set by the editor; not read in the stand-in).</summary>
  public TextReferences References { get; } = new TextReferences();

  /// <summary>The text of the line at <paramref name="position"/>.</summary>
  public bool TryGetLine(TextPosition position, out string line) => m_text.TryGetLine(position, out line);

  /// <summary>The matches of <paramref name="criteria"/> in the text.</summary>
  public TextSearchMatch[] Search(TextSearchCriteria criteria)
    => criteria is null ? Array.Empty<TextSearchMatch>() : criteria.GetMatches(m_text).ToArray();

  /// <summary>
  /// Replaces the text of <paramref name="match"/> with its criteria's replace term;
  /// <paramref name="replaced"/> is the range of the new text (null when the text there no longer matches).
  /// </summary>
  public bool Replace(TextSearchMatch match, out TextRange replaced)
  {
    replaced = null;
    if (!TryReplace(m_text, match, out var xformed, out replaced))
      return false;
    Set(xformed);
    return true;
  }

  /// <summary>Replaces all <paramref name="matches"/> (one change); <paramref name="replaced"/> are the ranges of the new texts in text order.</summary>
  public bool Replace(IEnumerable<TextSearchMatch> matches, out TextRange[] replaced)
  {
    var text = m_text;
    var done = new List<(int index, int length)>();
    // Last match first, so the indices of the ones before stay valid.
    foreach (var match in matches.OrderByDescending(m => m.Index))
    {
      if (!TryReplace(text, match, out var xformed, out _))
        continue;
      var delta = xformed.Length - text.Length;
      for (int i = 0; i < done.Count; i++)
        done[i] = (done[i].index + delta, done[i].length);
      done.Add((match.Index, match.Length + delta));
      text = xformed;
    }

    replaced = done.OrderBy(d => d.index).Select(d => GetRange(text, d.index, d.length)).ToArray();
    if (done.Count == 0)
      return false;
    Set(text);
    return true;
  }

  static bool TryReplace(string text, TextSearchMatch match, out string xformed, out TextRange range)
  {
    xformed = text;
    range = null;
    if (match?.Criteria is not TextSearchReplaceCriteria criteria
        || !TextSearchReplaceCriteria.TryReplace(criteria, text, match, out xformed))
      return false;
    range = GetRange(xformed, match.Index, match.Length + xformed.Length - text.Length);
    return true;
  }

  static TextRange GetRange(string text, int index, int length)
  {
    text.TryGetPosition(index, out var start);
    text.TryGetPosition(index + length, out var end);
    return new TextRange(start.LineNumber, start.ColumnNumber, end.LineNumber, end.ColumnNumber);
  }

  /// <summary>Sets the text; the change tells whether the text kept differs from what was given.</summary>
  public TextChange Set(string text)
  {
    m_text = text ?? string.Empty;
    var change = new TextChange(!string.Equals(m_text, text, StringComparison.Ordinal));
    Code?.RaiseTextChanged(change);
    Changed?.Invoke(Code, Code.TextChangedArgs.Empty);
    return change;
  }

  /// <summary>Puts the lines of <paramref name="directives"/> that the text does not have yet at its top.</summary>
  public void Set(IEnumerable<PackageSpecDirective> directives)
  {
    var lines = m_text.ToLines(false);
    var missing = directives
      .Select(d => d.Text)
      .Where(t => !string.IsNullOrWhiteSpace(t) && !lines.Any(l => l.Trim() == t.Trim()))
      .Distinct()
      .ToArray();
    if (missing.Length == 0)
      return;
    var newline = m_text.GetLineEnding();
    Set(string.Join(newline, missing) + newline + m_text);
  }

  /// <summary>The text as a build of <paramref name="context"/> compiles it (after the code's transformers); false when no transformer changed it.</summary>
  public bool TryGetTransformed(BuildContext context, ref string text)
  {
    if (!Transformers.Transform(context, Code, m_text, out var transformed))
      return false;
    text = transformed;
    return true;
  }

  /// <summary>The text and position after the editor-support transformers.</summary>
  public bool TryGetTransformed(int position, out string transformedText, out int transformedPosition)
    => Transformers.Support.Transform(Code, m_text, position, out transformedText, out transformedPosition);

  public bool TryGetPosition(int index, out TextPosition position) => m_text.TryGetPosition(index, out position);

  /// <summary>What the text specifies for runs (nothing is read in the stand-in).</summary>
  public ExecSpecifierResult GetExecSpecs() => ExecSpecifierResult.NotSpecified;

  /// <summary>The package specs the text's lines give.</summary>
  public PackageSpecEntries QueryPackageSpecs()
    => m_packageSpecifier?.QueryEntries(Code, m_text) ?? PackageSpecEntries.Empty;

  public static implicit operator string(TextContainer container) => container?.m_text;

  public override string ToString() => m_text;
}
