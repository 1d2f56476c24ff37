using System.Collections.Generic;
using System.Text;

using GrasshopperIO;

using Grasshopper2.Doc;
using Grasshopper2.Framework;

namespace Grasshopper2.Undo
{
  /// <summary>
  /// Describes an undo record as a collection of verbs and nouns.
  /// </summary>
  [IoId("00000000-eea5-4373-a60a-47b6622368c0")]
  public sealed class VerbNoun : IStorable
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="VerbNoun"/> class with a single verb and noun.
    /// </summary>
    /// <param name="verb">The verb.</param>
    /// <param name="noun">The noun.</param>
    public VerbNoun(string verb, string noun)
    {
      // Null becomes an empty string so formatting and combining never meet a null entry.
      Verbs = new[] { verb ?? string.Empty };
      Nouns = new[] { noun ?? string.Empty };
    }

    VerbNoun(string[] verbs, string[] nouns)
    {
      // The arrays are kept without copying; callers pass arrays they have just built and do not
      // keep.
      Verbs = verbs ?? new string[0];
      Nouns = nouns ?? new string[0];
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="VerbNoun"/> class.
    /// </summary>
    /// <param name="reader">The <see cref="VerbNoun"/> reader.</param>
    public VerbNoun(IReader reader)
    {
      // Reading takes the stored arrays as they are, so their lengths may differ and nothing here
      // lines verbs up with nouns.
      Verbs = reader.StringArray("Verbs");
      Nouns = reader.StringArray("Nouns");
    }

    /// <inheritdoc />
    public void Store(IWriter writer)
    {
      writer.StringArray("Verbs", Verbs);
      writer.StringArray("Nouns", Nouns);
    }

    /// <summary>
    /// Creates a <see cref="VerbNoun"/> from a verb and a noun.
    /// </summary>
    public static implicit operator VerbNoun((string verb, string noun) pair) =>
      new VerbNoun(pair.verb, pair.noun);

    /// <summary>
    /// Creates a <see cref="VerbNoun"/> from a sentence, where the first word is the verb and the remainder the noun.
    /// </summary>
    public static implicit operator VerbNoun(string sentence)
    {
      // A blank or whitespace-only sentence gives one empty verb and one empty noun rather than
      // empty arrays.
      if (string.IsNullOrWhiteSpace(sentence))
        return new VerbNoun(string.Empty, string.Empty);

      sentence = sentence.Trim();
      // Only the first space splits the sentence: "delete two objects" gives verb "delete" and
      // noun "two objects".
      var space = sentence.IndexOf(' ');
      if (space < 0)
        return new VerbNoun(sentence, string.Empty);

      return new VerbNoun(sentence.Substring(0, space), sentence.Substring(space + 1));
    }

    /// <summary>
    /// Formats a <see cref="VerbNoun"/> as a sentence.
    /// </summary>
    public static explicit operator string(VerbNoun verbNoun) => verbNoun.ToString();

    /// <summary>
    /// Combines the verbs and nouns of two instances, skipping duplicates.
    /// </summary>
    public static VerbNoun operator +(VerbNoun a, VerbNoun b)
    {
      // The left operand keeps its order and its own duplicates; only entries from the right are
      // checked, ignoring case.
      var verbs = new List<string>(a.Verbs);
      var nouns = new List<string>(a.Nouns);

      foreach (var verb in b.Verbs)
        if (!verbs.Exists(v => string.Equals(v, verb, StringComparison.OrdinalIgnoreCase)))
          verbs.Add(verb);

      foreach (var noun in b.Nouns)
        if (!nouns.Exists(n => string.Equals(n, noun, StringComparison.OrdinalIgnoreCase)))
          nouns.Add(noun);

      return new VerbNoun(verbs.ToArray(), nouns.ToArray());
    }

    /// <summary>
    /// Gets the verbs.
    /// </summary>
    public string[] Verbs { get; }

    /// <summary>
    /// Gets the nouns.
    /// </summary>
    public string[] Nouns { get; }

    /// <inheritdoc />
    public override string ToString() => ToString(null);

    /// <summary>
    /// Formats the verbs and nouns as a sentence, resolving object ids using the <paramref name="doc"/> if possible.
    /// </summary>
    /// <param name="doc">Optional document used to resolve object names.</param>
    public string ToString(Document doc)
    {
      // Duplicates are dropped ignoring case, and only the first verb is put in sentence case; the
      // rest are lowered.
      var seen = new HashSet<string>();

      var verbs = new List<string>();
      foreach (var verb in Verbs)
        if (seen.Add(verb.ToUpperInvariant()))
          verbs.Add(verbs.Count == 0 ? Prose.ToSentenceCase(verb) : verb.ToLowerInvariant());

      seen.Clear();
      var nouns = new List<string>();
      foreach (var noun in Nouns)
      {
        // Nouns are compared after being resolved, so two ids that name the same object show once.
        var name = ResolveNoun(noun, doc);
        if (seen.Add(name.ToUpperInvariant()))
          nouns.Add(name);
      }

      var sb = new StringBuilder();
      // Verbs "add", "move", "delete" read as "Add, move and delete".
      for (int i = 0; i < verbs.Count; i++)
        if (i == 0)
          sb.Append(verbs[i]);
        else if (i == verbs.Count - 1)
          sb.Append(" and ").Append(verbs[i]);
        else
          sb.Append(", ").Append(verbs[i]);

      // The last of two or more nouns gets a trailing space added, which a single noun does not.
      for (int i = 0; i < nouns.Count; i++)
        if (i == 0)
          sb.Append(" ").Append(nouns[i]);
        else if (i == nouns.Count - 1)
          sb.Append(" and ").Append(nouns[i]).Append(" ");
        else
          sb.Append(", ").Append(nouns[i]);

      return sb.ToString();
    }

    static string ResolveNoun(string noun, Document doc)
    {
      // A noun that parses as a Guid is taken to be an object id; any other text is shown as it
      // is.
      if (!Guid.TryParse(noun, out var id))
        return noun;

      var obj = doc?.Objects.Find(id);
      if (obj is not null)
        return obj.Nomen.Name;

      // When the document lacks the object, the id is tried as a type id among the known proxies,
      // then falls back to the word "object".
      var proxy = ObjectProxies.FindById(id);
      if (proxy is not null)
        return proxy.Nomen.Name;

      return "object";
    }
  }
}
