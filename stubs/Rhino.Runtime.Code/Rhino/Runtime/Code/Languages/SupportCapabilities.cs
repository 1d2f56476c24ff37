// Stand-in for the host scripting core (Rhino.Runtime.Code): what a language's editor support offers (diagnostics, completion, hover).

namespace Rhino.Runtime.Code.Languages;

public readonly struct SupportCapabilities : IEquatable<SupportCapabilities>
{
  readonly int m_flags;

  SupportCapabilities(int flags) { m_flags = flags; }

  public static SupportCapabilities None { get; } = new SupportCapabilities(0);
  public static SupportCapabilities Diagnostics { get; } = new SupportCapabilities(1);
  public static SupportCapabilities Completion { get; } = new SupportCapabilities(2);
  public static SupportCapabilities Hover { get; } = new SupportCapabilities(4);
  public static SupportCapabilities Formatting { get; } = new SupportCapabilities(8);
  public static SupportCapabilities All { get; } = new SupportCapabilities(1 | 2 | 4 | 8);

  public bool CanDiagnose => Has(Diagnostics);
  public bool CanFormat => Has(Formatting);
  public bool CanComplete => Has(Completion);
  public bool CanHover => Has(Hover);

  public bool Has(SupportCapabilities other) => (m_flags & other.m_flags) == other.m_flags;

  public static SupportCapabilities operator |(SupportCapabilities a, SupportCapabilities b) => new SupportCapabilities(a.m_flags | b.m_flags);
  public static SupportCapabilities operator +(SupportCapabilities a, SupportCapabilities b) => a | b;

  public bool Equals(SupportCapabilities other) => m_flags == other.m_flags;
  public override bool Equals(object obj) => obj is SupportCapabilities c && Equals(c);
  public override int GetHashCode() => m_flags;
}
