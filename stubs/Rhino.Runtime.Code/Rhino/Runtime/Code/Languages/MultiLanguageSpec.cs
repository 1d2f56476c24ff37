// Stand-in for the host scripting core (Rhino.Runtime.Code): a spec made of several specs: a language fits when it
// fits any (Or) or all (And) of them.

namespace Rhino.Runtime.Code.Languages;

public sealed class MultiLanguageSpec : LanguageSpec
{
  readonly LanguageSpec[] m_specs;

  public MultiLanguageSpec(MultiLanguageSpecCondition condition, params LanguageSpec[] specs) : base("*.*.*")
  {
    Condition = condition;
    m_specs = specs;
  }

  public MultiLanguageSpecCondition Condition { get; }

  public override bool Matches(LanguageIdentity identity)
    => Condition == MultiLanguageSpecCondition.Or ? m_specs.Any(s => s.Matches(identity)) : m_specs.All(s => s.Matches(identity));

  public override bool Matches(LanguageSpec other)
    => Condition == MultiLanguageSpecCondition.Or ? m_specs.Any(s => s.Matches(other)) : m_specs.All(s => s.Matches(other));

  public override string ToString() => string.Join(Condition == MultiLanguageSpecCondition.Or ? "|" : "&", m_specs.Select(s => s.ToString()));
}
