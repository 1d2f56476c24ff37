using System;
using System.Collections.Generic;
using System.Text;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.Framework;
using GrasshopperIO;
using GrasshopperIO.Serialization;

namespace Grasshopper.Undo
{
  /// <summary>
  /// A <see cref="VerbNoun"/> represents a logical pair of an action (verb) and a concept (noun) in the sense that
  /// the pair as a whole encapsulate a sentence that explains the purpose of an undo record.
  /// Undo records use this action pair to gives themselves a meaningful name eg. "Create Component", "Rename Group", etc.
  /// An instance of this class can contain multiple verbs or multiple nouns.
  /// </summary>
  [IoId("00000000-EEA5-4373-A60A-47B6622368C0")]
  public sealed class VerbNoun : IStorable
  {
    /// <summary>
    /// Creates a new singular verb and noun expression for use in <see cref="Undo.Record"/>s.
    /// </summary>
    /// <param name="verb">A verb expressing some form of change such as <code>Move</code> or <code>Rename</code>.</param>
    /// <param name="noun">A noun expressing an affected entity such as <code>Component</code> or <code>Parameter</code>.</param>
    public VerbNoun(string verb, string noun)
    {
      // Null words become empty strings, so the arrays never contain null.
      Verbs = new[] { verb ?? string.Empty };
      Nouns = new[] { noun ?? string.Empty };
    }

    /// <summary>
    /// Creates a new pair of verbs and nouns for use in <see cref="Undo.Record"/>s.
    /// </summary>
    /// <param name="verbs">One or more verbs expressing some form of change such as <code>Move, Delete</code> or <code>Rename</code>.</param>
    /// <param name="nouns">One or more nouns expressing an affected entity such as <code>Component</code> or <code>Parameter</code>.</param>
    private VerbNoun(string[] verbs, string[] nouns)
    {
      // Used by the + operator, which supplies the already merged word lists.
      Verbs = verbs ?? new string[0];
      Nouns = nouns ?? new string[0];
    }

    public VerbNoun(IReader reader)
    {
      Verbs = reader.StringArray(nameof(Verbs));
      Nouns = reader.StringArray(nameof(Nouns));
    }

    public void Store(IWriter writer)
    {
      writer.StringArray(nameof(Verbs), Verbs);
      writer.StringArray(nameof(Nouns), Nouns);
    }

    public static implicit operator VerbNoun((string, string) pair) => new VerbNoun(pair.Item1, pair.Item2);
    /// <summary>
    /// Splits at the first space. "Rename Parameter Group" gives the verb "Rename" and the noun
    /// "Parameter Group". A single word becomes a verb with an empty noun, and a blank sentence
    /// gives an empty pair.
    /// </summary>
    public static implicit operator VerbNoun(string sentence)
    {
      if (string.IsNullOrWhiteSpace(sentence))
        return new VerbNoun(string.Empty, string.Empty);

      sentence = sentence.Trim();
      int x = sentence.IndexOf(' ');
      if (x < 0)
        return new VerbNoun(sentence, string.Empty);

      string verb = sentence.Substring(0, x);
      string noun = sentence.Substring(x + 1);
      return new VerbNoun(verb, noun);
    }
    public static explicit operator string(VerbNoun verbNoun) => verbNoun.ToString();
    /// <summary>
    /// Union of both word lists, keeping a's words first and skipping words from b that match
    /// case-insensitively. "Move Component" + "move Group" gives the verbs [Move] and the nouns
    /// [Component, Group].
    /// </summary>
    public static VerbNoun operator +(VerbNoun a, VerbNoun b)
    {
      var verbs = new List<string>(a.Verbs);
      var nouns = new List<string>(a.Nouns);
      bool IsVerb(string verb)
      {
        for (int i = 0; i < verbs.Count; i++)
        {
          if (string.Equals(verbs[i], verb, StringComparison.OrdinalIgnoreCase))
            return true;
        }
        return false;
      }
      bool IsNoun(string noun)
      {
        for (int i = 0; i < nouns.Count; i++)
        {
          if (string.Equals(nouns[i], noun, StringComparison.OrdinalIgnoreCase))
            return true;
        }
        return false;
      }
      foreach (var verb in b.Verbs)
      {
        if (!IsVerb(verb))
          verbs.Add(verb);
      }
      foreach (var noun in b.Nouns)
      {
        if (!IsNoun(noun))
          nouns.Add(noun);
      }
      return new VerbNoun(verbs.ToArray(), nouns.ToArray());
    }
    /// <summary>
    /// Retrieves all defined verbs that this expression encapsulates.
    /// </summary>
    public string[] Verbs
    {
      get;
    }

    /// <summary>
    /// Retrieves all defined nouns that this expression encapsulates.
    /// </summary>
    public string[] Nouns
    {
      get;
    }

    /// <summary>
    /// Composes an English sentence based on the combination of verbs and nouns in this expression.
    /// When multiple words are provided the iterator will use the standard 'and' "non-oxford" convention.
    /// </summary>
    public override string ToString() => ToString(null);
    public string ToString(Document doc)
    {
      // Build the verbs prefix
      var unique = new HashSet<string>();
      var verbs = new List<string>();
      foreach (var verb in Verbs)
      {
        // Verbs are deduplicated case-insensitively. The first is put in sentence case and the
        // rest in lower case, e.g. "Move, rename and delete".
        if (unique.Add(verb.ToUpperInvariant()))
        {
          if (verbs.Count == 0)
            verbs.Add(Prose.ToSentenceCase(verb));
          else
            verbs.Add(verb.ToLowerInvariant());
        }
      }
      unique.Clear();

      // Resolve any undo identifiers to user friendly names
      var nouns = new List<string>();
      foreach (var input in Nouns)
      {
        // Nouns are resolved before deduplication, so two identifiers that resolve to the same
        // name appear only once.
        var noun = ResolveNoun(input, doc);
        if (unique.Add(noun.ToUpperInvariant()))
          nouns.Add(noun);
      }

      // Put everyting together
      var sb = new StringBuilder();
      for (int i = 0; i < verbs.Count; i++)
      {
        if (i == 0)
          sb.Append(verbs[i]);
        else if (i == verbs.Count - 1)
          sb.Append(" and ").Append(verbs[i]);
        else
          sb.Append(", ").Append(verbs[i]);
      }
      for (int i = 0; i < nouns.Count; i++)
      {
        if (i == 0)
          sb.Append(' ').Append(nouns[i]);
        else if (i == nouns.Count - 1)
          sb.Append(" and ").Append(nouns[i]).Append(' ');
        else
          sb.Append(", ").Append(nouns[i]);
      }
      return sb.ToString();
    }

    /// <summary>
    /// A noun that parses as a Guid is looked up first in the document, then among object proxies.
    /// If neither finds it, the noun becomes "object".
    /// </summary>
    static string ResolveNoun(string noun, Document doc)
    {
      if (Guid.TryParse(noun, out Guid guid))
      {
        // The noun is actually an identifier from the undo action
        if (doc != null)
        {
          var instance = doc.Objects.Find(guid);
          if (instance != null)
            return instance.Nomen.Name;
        }
        var proxy = ObjectProxies.FindById(guid);
        if (proxy != null)
          return proxy.Nomen.Name;
        return "object";
      }

      // The noun is actually a noun
      return noun;
    }
  }
}
