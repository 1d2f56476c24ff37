using System;
using Grasshopper2.Extensions;

namespace Grasshopper2.UI.TabbedPanel
{
  /// <summary>
  /// Describes a static layout rule that specifies the layout of a tabbed panel instance.
  /// Every rule is immutable and once parsed will remain valid for the entire Grasshopper 2 application.
  /// </summary>
  public sealed class Rule : IEquatable<Rule>
  {
    /// <summary>
    /// Private so every rule goes through a factory or the parser, which check the selector and
    /// normalise the argument before it is stored.
    /// </summary>
    private Rule(RuleKind kind, Selector selector, String argument)
    {
      this.Kind = kind;
      this.Selector = selector;
      this.Argument = argument;
    }

    /// <summary>
    /// Creates a "show" rule. Perhaps you want to do this to highlight beta features.
    /// </summary>
    public static Rule CreateShowRule(Selector selector)
    {
      if (selector == null)
        throw new ArgumentNullException(nameof(selector));

      return new Rule(RuleKind.Show, selector, null);
    }
    /// <summary>
    /// Creates a "hide" rule. Perhaps you want to do this to remove buggy code or atrophied features.
    /// </summary>
    public static Rule CreateHideRule(Selector selector)
    {
      if (selector == null)
        throw new ArgumentNullException(nameof(selector));

      return new Rule(RuleKind.Hide, selector, null);
    }
    /// <summary>
    /// Creates a "move" rule. Perhaps you want to do this to make common features more accessible.
    /// </summary>
    public static Rule CreateMoveRule(Selector selector, Selector target)
    {
      if (selector == null)
        throw new ArgumentNullException(nameof(selector));

      // The target selector is stored as text, so a move rule prints and compares through its
      // argument string rather than a second selector.
      return new Rule(RuleKind.Move, selector, target.ToString());
    }
    /// <summary>
    /// Creates a "slot" rule. Perhaps you want to do this to de-clutter a fully packed panel by creating a new one.
    /// </summary>
    public static Rule CreateSlotRule(Selector selector, int slot)
    {
      if (selector == null)
        throw new ArgumentNullException(nameof(selector));

      // Negative slots are clamped to zero, so "Slot X -3" yields a rule with argument "0".
      return new Rule(RuleKind.Slot, selector, $"{Math.Max(0, slot)}");
    }
    /// <summary>
    /// Creates a "rank" rule. Perhaps you want to do this to limit the scope of a child panel by demoting a component or two.
    /// </summary>
    public static Rule CreateRankRule(Selector selector, Rank rank)
    {
      if (selector == null)
        throw new ArgumentNullException(nameof(selector));

      return new Rule(RuleKind.Rank, selector, $"{rank}");
    }
    /// <summary>
    /// Creates a "sort" rule. Perhaps you want to do this to cluster related components together.
    /// </summary>
    public static Rule CreateSortRule(Selector selector, String sortKey)
    {
      if (selector == null)
        throw new ArgumentNullException(nameof(selector));
      // Sorting applies across all slots of the selected range, so a selector pinned to one slot
      // is rejected here as well as for parsed text.
      if (!selector.AnySlot)
        throw new ArgumentException("A 'sort' rule may not specify a certain slot.");
      if (selector.Empty)
        throw new ArgumentException("A 'sort' rule may not specify an empty selector.");

      // A blank key falls back to the wildcard "*.*.*" instead of failing.
      if (String.IsNullOrWhiteSpace(sortKey))
        sortKey = "*.*.*";

      return new Rule(RuleKind.Sort, selector, sortKey);
    }
    /// <summary>
    /// Creates a "cite" rule. Rather than embedding a bunch of rules inside your panel, place rules in a text file then cite that text file here.
    /// </summary>
    public static Rule CreateCiteRule(String ruleSet)
    {
      if (String.IsNullOrWhiteSpace(ruleSet))
        throw new ArgumentNullException(nameof(ruleSet));

      return new Rule(RuleKind.Cite, null, ruleSet);
    }
    /// <summary>
    /// Creates a "tint" rule. Perhaps you want to do this to give an item in the panel a special colour.
    /// </summary>
    public static Rule CreateTintRule(Selector selector, String colourHint)
    {
      // No null check here, unlike the other factories; ToString and Equals tolerate a null
      // selector.
      return new Rule(RuleKind.Tint, selector, colourHint);
    }

    /// <summary>
    /// Create a "Note" rule that has no effect whatsoever. Use this to provide a comment about your layout.
    /// The comment can be single or multi-line.
    /// </summary>
    public static Rule CreateNote(String comment)
    {
      // Only the platform newline is folded into "¶", keeping a note on one text line when a rule
      // set is printed; a lone "\n" on Windows survives.
      comment = comment.Replace(Environment.NewLine, "¶");
      return new Rule(RuleKind.Note, Selector.Any, comment);
    }

    /// <summary>
    /// Parses a single textual command. Commands are case-insensitive.
    /// </summary>
    public static Rule TryParse(String command, out String failureReason)
    {
      try
      {
        failureReason = null;
        // Any exception from parsing, including int.Parse in a slot rule, becomes the failure
        // reason and a null result.
        return Parse(command);
      }
      catch (Exception x)
      {
        failureReason = x.Message;
        return null;
      }
    }
    private static Rule Parse(String command)
    {
      // We want to be able to create empty rules, so skip if there's no text.
      if (String.IsNullOrWhiteSpace(command) || command.StartsWith("Note ") || command.StartsWith("#"))
      {
        // Blank, "Note " and "#" lines all become notes whose argument is the whole line, so
        // comments round-trip through ToString unchanged. These prefix checks are case-sensitive;
        // "note ..." instead reaches the tag check below.
        return CreateNote(command);
      }

      // Each rule starts with a mandatory 4-letter tag.
      if (command.Length < 4)
        throw new ArgumentException("Invalid command: '" + command + "'");
      var tag = command.Substring(0, 4);
      if (!ParseRuleKind(tag, out RuleKind kind))
        throw new ArgumentException("Unknown command: '" + tag + "'");

      // Reached for a lower- or mixed-case "note" tag, which the prefix test above missed.
      if (kind == RuleKind.Note)
        return CreateNote(command);

      // Every command has an argument. Pull it off.
      if (command.Length == 4 || !Char.IsWhiteSpace(command[4]))
        throw new ArgumentException("Every layout command name must be followed by whitespace.");
      // A tag followed by a single whitespace character has nothing left to parse.
      if (command.Length <= 5)
        throw new ArgumentException("Command without arguments: '" + command + "'");

      var text = command.Substring(5).Trim();
      // Cite takes a rule set name, not a selector, so it skips selector parsing.
      if (kind == RuleKind.Cite)
        return ParseCite(text);

      // All remaining commands start with a selector argument.
      var extents = ParseSelectorRange(text, 0);
      int idx = extents.Start;
      int end = extents.End;
      if (idx < 0 || end < idx)
        throw new ArgumentException("Every rule must be followed by a selector or list of IDs.");

      // Uses an extension Substring overload taking start, end and a flag.
      var selector = Selector.TryParse(text.Substring(idx, end, true));
      if (selector == null)
        throw new ArgumentException("Invalid selector notation. Required format is 'Tab[.Panel[.Item]]'");

      // When the selector ends the text there is no remaining argument; otherwise the rest after
      // the selector, trimmed, is passed to the kind-specific parser.
      if (end == text.Length - 1)
        text = String.Empty;
      else
        text = text.Substring(end + 1).Trim();

      // Pick apart the command.
      switch (kind)
      {
        // Unreachable because notes return earlier, but it keeps every kind handled inside the
        // switch.
        case RuleKind.Note: return CreateNote(command);
        case RuleKind.Hide: return ParseHide(selector, text);
        case RuleKind.Show: return ParseShow(selector, text);
        case RuleKind.Move: return ParseMove(selector, text);
        case RuleKind.Rank: return ParseRank(selector, text);
        case RuleKind.Slot: return ParseSlot(selector, text);
        case RuleKind.Sort: return ParseSort(selector, text);
        case RuleKind.Tint: return ParseTint(selector, text);
      }

      throw new ArgumentException("Unrecognised command: '" + tag + "'");
    }
    private static bool ParseRuleKind(string text, out RuleKind kind)
    {
      // Makes tags case-insensitive, so "HIDE" and "Hide" parse alike.
      text = text.ToLowerInvariant();
      switch (text)
      {
        case "note":
          kind = RuleKind.Note;
          return true;
        case "hide":
          kind = RuleKind.Hide;
          return true;
        case "show":
          kind = RuleKind.Show;
          return true;
        case "move":
          kind = RuleKind.Move;
          return true;
        case "slot":
          kind = RuleKind.Slot;
          return true;
        case "rank":
          kind = RuleKind.Rank;
          return true;
        case "sort":
          kind = RuleKind.Sort;
          return true;
        case "tint":
          kind = RuleKind.Tint;
          return true;
        case "cite":
          kind = RuleKind.Cite;
          return true;
        default:
          // Kind must be assigned on every path; callers ignore it when false is returned.
          kind = RuleKind.Note;
          return false;
      }
    }
    /// <summary>
    /// Returns the inclusive start and end of the first selector token after skipping leading
    /// whitespace. A token opening with '{' runs to the matching '}' and may contain spaces;
    /// otherwise it ends before the next whitespace. For "  A.B rest" this gives (2, 4).
    /// </summary>
    private static (int Start, int End) ParseSelectorRange(string text, int index)
    {
      bool found = false;
      bool list = false;
      int idx = index;

      for (int i = index; i < text.Length; i++)
      {
        var c = text[i];
        if (!found)
        {
          // Tracks the current character until the first non-whitespace one, so idx ends up at the
          // token start.
          idx = i;
          if (!Char.IsWhiteSpace(c))
            found = true;
          if (c == '{')
            list = true;
        }
        else
        {
          if (list && c == '}')
            return (idx, i);
          if (!list && Char.IsWhiteSpace(c))
            return (idx, i - 1);
        }
      }

      // An unclosed '{' list is reported as no selector rather than running to end of text.
      if (list)
        return (-1, -1);

      if (!found)
        return (-1, -1);

      return (idx, text.Length - 1);
    }

    private static Rule ParseHide(Selector selector, String argument)
    {
      if (!String.IsNullOrWhiteSpace(argument))
        throw new ArgumentException("The 'Hide' command only takes a single argument.");

      return CreateHideRule(selector);
    }
    private static Rule ParseShow(Selector selector, String argument)
    {
      if (!String.IsNullOrWhiteSpace(argument))
        throw new ArgumentException("The 'Show' command only takes a single argument.");

      return CreateShowRule(selector);
    }
    private static Rule ParseMove(Selector selector, String argument)
    {
      if (String.IsNullOrWhiteSpace(argument))
        throw new ArgumentException("The 'Move' command requires a second argument specifying the destination tab and panel.");

      var target = Selector.TryParse(argument);
      if (target == null)
        throw new ArgumentException("The second argument of the 'Move' command must be a valid selector pattern.");
      // A move destination must be a pattern; an ID list selects items and cannot name a place.
      if (target.Guids != null)
        throw new ArgumentException("The second argument of the 'Move' command may not be a list of IDs.");

      return CreateMoveRule(selector, target);
    }
    private static Rule ParseSlot(Selector selector, String argument)
    {
      // Throws on empty or non-numeric text; TryParse turns that into a line error.
      var index = int.Parse(argument);
      return CreateSlotRule(selector, index);
    }
    private static Rule ParseRank(Selector selector, String argument)
    {
      argument = argument.ToLowerInvariant();
      switch (argument)
      {
        case "vital":
        case "first":
        case "primary":
        case "1":
          return CreateRankRule(selector, Rank.Vital);

        case "important":
        case "secondary":
        case "second":
        case "2":
          return CreateRankRule(selector, Rank.Important);

        case "third":
        case "normal":
        case "tertiary":
        case "3":
          return CreateRankRule(selector, Rank.Normal);

        case "obscure":
        case "fourth":
        // Spelling is matched as written; changing it breaks existing rule text using it.
        case "quarternary":
        case "4":
          return CreateRankRule(selector, Rank.Obscure);

        case "hidden":
        case "obsolete":
          return CreateRankRule(selector, Rank.Hidden);

        default:
          throw new ArgumentException("Invalid rank type: '" + argument + "'");
      }
    }
    private static Rule ParseSort(Selector selector, String argument)
    {
      if (String.IsNullOrWhiteSpace(argument))
        throw new ArgumentException("The argument for a 'Sort' command must be a non-empty textual key.");
      // Braces around the key are optional; "{a.b}" and "a.b" give the same key, and "{}" is
      // rejected below.
      if (argument[0] == '{' && argument[argument.Length - 1] == '}')
        argument = argument.Substring(1, argument.Length - 2);
      if (argument.Length == 0)
        throw new ArgumentException("The argument for a 'Sort' command must be a non-empty textual key.");

      return CreateSortRule(selector, argument);
    }
    private static Rule ParseTint(Selector selector, String argument)
    {
      // A tint applies only to whole tabs, so any section, slot or item constraint is refused.
      if (!selector.AnySection)
        throw new ArgumentException("The first argument of the 'Tint' command may not specify a section.");
      if (!selector.AnySlot)
        throw new ArgumentException("The first argument of the 'Tint' command may not specify a slot.");
      if (!selector.AnyItem)
        throw new ArgumentException("The first argument of the 'Tint' command may not specify an item.");

      if (String.IsNullOrWhiteSpace(argument))
        throw new ArgumentException("The second argument of the 'Tint' command must be a colour description.");

      return CreateTintRule(selector, argument);
    }
    private static Rule ParseCite(String argument)
    {
      if (String.IsNullOrWhiteSpace(argument))
        throw new ArgumentException("A 'Cite' command requires a single argument specifying the rules to import.");

      return CreateCiteRule(argument);
    }

    /// <summary>
    /// Gets the kind of the rule.
    /// </summary>
    public RuleKind Kind { get; }
    /// <summary>
    /// Gets the pattern used to select an existing tab, panel or item.
    /// </summary>
    public Selector Selector { get; }
    /// <summary>
    /// Gets the arguments for this rule.
    /// </summary>
    public String Argument { get; }

    public override string ToString()
    {
      // Notes print their raw text, so comment lines read back as the same note.
      if (Kind == RuleKind.Note)
        return Argument;

      var arg = String.Empty;
      if (!String.IsNullOrWhiteSpace(Argument))
        arg = " " + Argument;

      var sel = " " + Selector?.ToString();
      // Cite rules have no selector; omitting it keeps the output parseable as "Cite name".
      if (Kind == RuleKind.Cite)
        sel = String.Empty;

      return Kind.ToString() + sel + arg;
    }

    public bool Equals(Rule other)
    {
      if (other is null)
        return false;

      if (Kind != other.Kind)
        return false;
      // A rule with a null selector skips this check, so it matches any other selector of the same
      // kind and argument.
      if (this.Selector != null && !Selector.Equals(other.Selector))
        return false;
      // Arguments compare ordinally and case-sensitively, even though parsing lowercases only tags
      // and rank words.
      if (!String.Equals(Argument, other.Argument, StringComparison.Ordinal))
        return false;

      return true;
    }
  }
}
