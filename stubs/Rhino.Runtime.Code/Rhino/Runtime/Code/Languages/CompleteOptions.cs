// Stand-in for the host scripting core (Rhino.Runtime.Code): how completion behaves; a value not set falls back to the language's default.

namespace Rhino.Runtime.Code.Languages;

public sealed class CompleteOptions : IEquatable<CompleteOptions>
{
  public CompleteOptions() { }

  public CompleteOptions(CompleteOptions other)
  {
    Snippets = other?.Snippets;
    BeforeTyping = other?.BeforeTyping;
    WordBased = other?.WordBased;
    Nested = other?.Nested;
  }

  public bool? Snippets { get; set; }
  public bool? BeforeTyping { get; set; }
  public bool? WordBased { get; set; }
  public bool? Nested { get; set; }

  /// <summary>The options of <paramref name="a"/>, with the values set in <paramref name="b"/> over them.</summary>
  public static CompleteOptions operator ^(CompleteOptions a, CompleteOptions b)
    => new CompleteOptions
    {
      Snippets = b?.Snippets ?? a?.Snippets,
      BeforeTyping = b?.BeforeTyping ?? a?.BeforeTyping,
      WordBased = b?.WordBased ?? a?.WordBased,
      Nested = b?.Nested ?? a?.Nested,
    };

  public bool Equals(CompleteOptions other)
    => other is not null && Snippets == other.Snippets && BeforeTyping == other.BeforeTyping && WordBased == other.WordBased && Nested == other.Nested;
  public override bool Equals(object obj) => Equals(obj as CompleteOptions);
  public override int GetHashCode() => (Snippets, BeforeTyping, WordBased, Nested).GetHashCode();
}
