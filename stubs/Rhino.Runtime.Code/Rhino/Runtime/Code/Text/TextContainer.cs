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

  /// <summary>The sources the text loads (none are read in the stand-in).</summary>
  public IEnumerable<SourceCode> References => Array.Empty<SourceCode>();

  public void Set(string text)
  {
    m_text = text ?? string.Empty;
    Changed?.Invoke(Code, Code.TextChangedArgs.Empty);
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
