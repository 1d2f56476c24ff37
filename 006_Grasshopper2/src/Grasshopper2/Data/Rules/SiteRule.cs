/*
 * Turns a textual address pattern, such as {0;*;1 to 3}[<5], into one rule per path level plus an
 * optional item rule, and then tests tree paths and item indices against them. TryParse drives the
 * pipeline: RepairRuleNotation normalizes the text, RuleNotationState checks it character by
 * character, it is cut into path and item fragments, and ParseRule turns each fragment into an
 * IRule tree of numbers, ranges, groups, sequences, negations and and/or chains. Successful parses
 * are kept in a static cache keyed on the raw text, so later calls return the same instance.
 * Matching walks the path rules recursively, letting a '*' rule absorb a variable number of path
 * elements.
 */
using System;
using System.Collections.Generic;
using Grasshopper2.Extensions;
using Rhino;

namespace Grasshopper2.Data.Rules
{
  /// <summary>
  /// Its own fields are set only in the constructor and never changed afterwards, so one instance
  /// can be shared by every caller that receives it from the cache.
  /// </summary>
  [System.Diagnostics.DebuggerDisplay("{ToString()}")]
  public sealed class SiteRule
  {
    #region private classes

    /// <summary>
    /// Single-pass validator for the already repaired notation. Each character is fed to
    /// ConsumeNotationCharacter in order, and ConsumeNotationEnd is called once afterwards; the
    /// first broken rule throws a RuleException. Together the checks only accept the shape {...}
    /// optionally followed by [...], with nothing outside those blocks.
    /// </summary>
    private class RuleNotationState
    {
      public RuleNotationState()
      {
        PathDepth = 0;
        ItemDepth = 0;
        RuleDepth = 0;
        Previous = '\0';
        PathBlockExists = false;
        ItemBlockExists = false;
      }

      private bool PathBlockExists { get; set; }

      private bool ItemBlockExists { get; set; }

      /// <summary>
      /// PathDepth and ItemDepth never exceed 1, because a second opening bracket of either kind is
      /// rejected; they record whether the scanner is currently inside that block.
      /// </summary>
      private int PathDepth { get; set; }

      private int ItemDepth { get; set; }

      /// <summary>
      /// Nesting depth of ( ) groups; it must be back to zero before a block closes and at the end
      /// of the text.
      /// </summary>
      private int RuleDepth { get; set; }

      /// <summary>
      /// Last non-whitespace character seen. It starts as '\0' so the first character never trips
      /// an adjacency check, and it is used to reject empty blocks and doubled separators or
      /// operators.
      /// </summary>
      private char Previous { get; set; }

      public void ConsumeNotationCharacter(char c)
      {
        // Order matters: unknown characters are rejected first, then anything outside a block, so
        // the bracket checks below only see symbols that are inside a block or open one.
        ValidateDisallowedChars(c);
        ValidateCharsOutsidePathOrItemBlocks(c);
        switch (c)
        {
          case PathOpenBracket:
            ValidatePathBlockStart();
            break;
          case PathCloseBracket:
            ValidatePathBlockEnd();
            break;
          case ItemOpenBracket:
            ValidateItemBlockStart();
            break;
          case ItemCloseBracket:
            ValidateItemBlockEnd();
            break;
          case RuleOpenBracket:
            ValidateRuleBlockStart();
            break;
          case RuleCloseBracket:
            ValidateRuleBlockEnd();
            break;
          case PathSeparator:
            ValidatePathSeparator();
            break;
          case Separator:
            ValidateSeparator();
            break;
          case AndOperator:
            ValidateAndOperator();
            break;
          case OrOperator:
            ValidateOrOperator();
            break;
        }
        if (!Char.IsWhiteSpace(c)) Previous = c;
      }

      /// <summary>
      /// Runs after the last character. Since an item block can only follow a path block, the first
      /// check in effect requires a path block; the depth checks catch a notation cut off before
      /// its closing brackets.
      /// </summary>
      public void ConsumeNotationEnd()
      {
        if (!PathBlockExists && !ItemBlockExists) throw new RuleException($"Rule notation demands at least one '{PathBrackets}' or '{ItemBrackets}' block.");
        if (RuleDepth > 0) throw new RuleException($"Rule notation demands that every '{RuleOpenBracket}' is followed by a closing '{RuleCloseBracket}'.");
        if (PathDepth > 0) throw new RuleException($"Rule notation demands that every '{PathOpenBracket}' is followed by a closing '{PathCloseBracket}'.");
        if (ItemDepth > 0) throw new RuleException($"Rule notation demands that every '{ItemOpenBracket}' is followed by a closing '{ItemCloseBracket}'.");
      }

      private void ValidateDisallowedChars(char c)
      {
        if (!IsAllowedChar(c)) throw new RuleException($"Character '{c}' is not a recognized rule notation symbol.");
      }

      /// <summary>
      /// Outside both blocks only an opening '{' or '[' is accepted. Example: in '{1}[2]3' the '3'
      /// arrives with both depths at zero and throws.
      /// </summary>
      private void ValidateCharsOutsidePathOrItemBlocks(char c)
      {
        if (PathDepth != 0) return;
        if (ItemDepth != 0) return;
        if (c == PathOpenBracket) return;
        if (c == ItemOpenBracket) return;
        throw new RuleException($"Rule notation disallows the use of any symbol outside of '{PathBrackets}' or '{ItemBrackets}' blocks.");
      }

      /// <summary>
      /// A second '{' always trips the first check, because PathBlockExists stays true after the
      /// block closes.
      /// </summary>
      private void ValidatePathBlockStart()
      {
        if (PathBlockExists) throw new RuleException($"Rule notation allows the use of only one '{PathOpenBracket}' symbol.");
        if (ItemDepth > 0) throw new RuleException($"Rule notation disallows the use of the '{PathOpenBracket}' symbol inside a '{ItemBrackets}' block.");
        if (ItemBlockExists) throw new RuleException($"Rule notation disallows the use of the '{PathOpenBracket}' symbol after a '{ItemBrackets}' block.");

        PathBlockExists = true;
        PathDepth++;
      }

      private void ValidatePathBlockEnd()
      {
        // '{}' is rejected here because Previous is still '{' when '}' arrives.
        if (Previous == PathOpenBracket) throw new RuleException($"Rule notation disallows the usage of empty '{PathBrackets}' blocks.");
        if (!PathBlockExists || PathDepth != 1) throw new RuleException($"Rule notation demands that every '{PathCloseBracket}' is preceded by a '{PathOpenBracket}'.");
        if (RuleDepth > 0) throw new RuleException($"Rule notation demands that all '{RuleBrackets}' groups are closed prior to a '{PathCloseBracket}' symbol.");
        PathDepth--;
      }

      private void ValidateItemBlockStart()
      {
        if (ItemBlockExists) throw new RuleException($"Rule notation allows the use of only one '{ItemOpenBracket}' symbol.");
        if (PathDepth > 0) throw new RuleException($"Rule notation disallows the use of the '{ItemOpenBracket}' symbol inside a '{PathBrackets}' block.");
        if (ItemDepth > 0) throw new RuleException($"Rule notation disallows the use of the '{ItemOpenBracket}' symbol inside a '{ItemBrackets}' block.");
        // Together with the checks in ValidatePathBlockStart, this fixes the order of the blocks:
        // '{0}[1]' passes, while '[1]{0}' throws here at its first character.
        if (!PathBlockExists) throw new RuleException($"Rule notation only allows a '{ItemBrackets}' block after a '{PathBrackets}' block.");

        ItemBlockExists = true;
        ItemDepth++;
      }

      private void ValidateItemBlockEnd()
      {
        if (Previous == ItemOpenBracket) throw new RuleException($"Rule notation disallows the usage of empty '{ItemBrackets}' blocks.");
        if (!ItemBlockExists || ItemDepth != 1) throw new RuleException($"Rule notation demands that every '{ItemCloseBracket}' is preceded by a '{ItemOpenBracket}'.");
        if (RuleDepth > 0) throw new RuleException($"Rule notation demands that all '{RuleBrackets}' groups are closed prior to a '{ItemCloseBracket}' symbol.");
        ItemDepth--;
      }

      /// <summary>
      /// Parentheses may nest to any depth; RuleDepth counts them, and ValidateRuleBlockEnd plus
      /// the block-closing checks keep that count balanced.
      /// </summary>
      private void ValidateRuleBlockStart()
      {
        if (PathDepth == 0 && ItemDepth == 0) throw new RuleException($"Rule notation only allows usage of '{RuleOpenBracket}' inside '{PathBrackets}' or '{ItemBrackets}' blocks.");
        RuleDepth++;
      }

      /// <summary>
      /// Rejects '()' and a ')' with no open group. Example: in '{1)}' the ')' arrives with
      /// RuleDepth 0 and throws.
      /// </summary>
      private void ValidateRuleBlockEnd()
      {
        if (Previous == RuleOpenBracket) throw new RuleException($"Rule notation disallows the usage of empty '{RuleBrackets}' blocks.");
        if (RuleDepth == 0) throw new RuleException($"Rule notation demands that every '{RuleCloseBracket}' is preceded by a matching '{RuleOpenBracket}'.");
        RuleDepth--;
      }

      /// <summary>
      /// ';' separates path levels, so it is only valid at the top level of the path block. It may
      /// not appear inside ( ) or in the item block, where PathDepth is zero and the second check
      /// throws. A doubled ';;' would produce an empty level.
      /// </summary>
      private void ValidatePathSeparator()
      {
        if (Previous == PathSeparator) throw new RuleException($"Rule notation disallows the use of consecutive '{PathSeparator}' symbols.");
        if (PathDepth != 1) throw new RuleException($"Rule notation demands that every '{PathSeparator}' is inside a '{PathBrackets}' block.");
        if (RuleDepth > 0) throw new RuleException($"Rule notation disallows the usage of '{PathSeparator}' inside a '{RuleBrackets}' block.");
        if (ItemDepth > 0) throw new RuleException($"Rule notation disallows the usage of '{PathSeparator}' inside a '{ItemBrackets}' block.");
      }

      /// <summary>
      /// Commas are accepted anywhere inside a block, including inside ( ); only ',,' is refused
      /// here.
      /// </summary>
      private void ValidateSeparator()
      {
        if (Previous == Separator) throw new RuleException($"Rule notation disallows the use of consecutive '{Separator}' symbols.");
      }

      /// <summary>
      /// Any two of '&amp;' and '|' back to back are refused. Example: in '1&amp;|2' the '|' sees
      /// Previous '&amp;' and ValidateOrOperator throws.
      /// </summary>
      private void ValidateAndOperator()
      {
        if (Previous == AndOperator) throw new RuleException("Rule notation disallows the usage of consecutive 'and' operators.");
        if (Previous == OrOperator) throw new RuleException("Rule notation disallows the usage of consecutive 'or and' operators.");
      }

      private void ValidateOrOperator()
      {
        if (Previous == OrOperator) throw new RuleException("Rule notation disallows the usage of consecutive 'or' operators.");
        if (Previous == AndOperator) throw new RuleException("Rule notation disallows the usage of consecutive 'and or' operators.");
      }
    }

    /// <summary>
    /// Raised for every notation error; TryParse catches it and hands its message back to the
    /// caller.
    /// </summary>
    private class RuleException : Exception
    {
      public RuleException(string message)
        : base(message) { }

      public RuleException()
        : base() { }

      public RuleException(string message, Exception innerException)
        : base(message, innerException) { }
    }

    /// <summary>
    /// Comparison prefix read by ParseRangeNotation; ParseNumberRule turns each kind into a
    /// RuleNumber or a RuleRange.
    /// </summary>
    private enum RangeNotation
    {
      Normal,
      SmallerThan,
      SmallerThanOrEqual,
      LargerThan,
      LargerThanOrEqual,
    }

    #endregion
    
    #region constants

    //Operators
    public const char LessOperator = '<';
    /// <summary>
    /// RepairRuleNotation converts the two-character forms '&lt;=' and '&gt;=', and the keywords it
    /// handles, into these single symbols before validation. The validator and parser therefore
    /// only ever see one character per operator.
    /// </summary>
    public const char LessEqualOperator = '≤';
    public const char MoreOperator = '>';
    public const char MoreEqualOperator = '≥';
    public const char OrOperator = '|';
    public const char AndOperator = '&';
    public const char NotOperator = '!';
    public const char Separator = ',';
    public const string RangeCode = " to ";
    public const char RangeSymbol = '~';
    public const string SequenceCode = "...";
    public const char SequenceSymbol = '…';
    public const char PathSeparator = ';';
    public const char AnyNumberSymbol = '?';
    public const char AnyNumbersSymbol = '*';
    public const char PathOpenBracket = '{';
    public const char PathCloseBracket = '}';
    public const char ItemOpenBracket = '[';
    public const char ItemCloseBracket = ']';
    public const char RuleOpenBracket = '(';
    public const char RuleCloseBracket = ')';
    /// <summary>
    /// Display strings for error messages; PathBrackets is also what ToString writes for a rule
    /// without path rules.
    /// </summary>
    public const string PathBrackets = "{ }";
    public const string ItemBrackets = "[ ]";
    public const string RuleBrackets = "( )";

    #endregion

    #region Linguistic parser logic

    /// <summary>
    /// Cache from raw input text to parsed rule. Only successful parses are stored, so failing text
    /// is parsed again on every call. Keys are taken before uppercasing and whitespace removal, so
    /// '{0}' and '{ 0 }' are separate entries.
    /// </summary>
    private static readonly Dictionary<string, SiteRule> _ruleTable = new Dictionary<string, SiteRule>();
    private static HashSet<char> _chars;

    /// <summary>
    /// The set is built on first use. Only digits and operator symbols are admitted, so letters
    /// left over after the keyword replacements, as in 'ONE', fail validation at their first
    /// letter.
    /// </summary>
    private static bool IsAllowedChar(char c)
    {
      _chars ??= new HashSet<char>
      {
        '0', '1', '2', '3', '4', '5', '6', '7', '8', '9',
        OrOperator, AndOperator, NotOperator, LessOperator, LessEqualOperator, MoreOperator,
        MoreEqualOperator, Separator, PathSeparator, RangeSymbol, SequenceSymbol,
        AnyNumberSymbol, AnyNumbersSymbol, PathOpenBracket, PathCloseBracket, ItemOpenBracket,
        ItemCloseBracket, RuleOpenBracket, RuleCloseBracket
      };

      return _chars.Contains(c);
    }

    /// <summary>
    /// Rebuilds notation from each rule's Notation, joining path levels with '; ' and appending the
    /// item rule in square brackets when there is one.
    /// </summary>
    public override string ToString()
    {
      var item = string.Empty;
      if (_itemRule != null) item = $"[{_itemRule.Notation}]";
      if (_pathRules.Count == 0)
        return $"{PathBrackets}{item}";

      var path = new List<string>();
      foreach (IRule rule in _pathRules)
        path.Add(rule.Notation);

      return $"{{{string.Join("; ", path)}}}{item}";
    }

    /// <summary>
    /// Returns null and leaves message null for null or whitespace input. It returns null with the
    /// exception text when parsing fails, and otherwise the parsed rule, which may be a cached
    /// instance shared with earlier callers.
    /// </summary>
    public static SiteRule TryParse(string text, out string message)
    {
      message = null;
      if (string.IsNullOrWhiteSpace(text)) return null;

      // Check if notation already exists in rule cache.
      if (_ruleTable.TryGetValue(text, out SiteRule cachedValue))
        return cachedValue;

      try
      {
        // Parse a new rule from the notation notation.
        var siteRule = ParseRules(text);
        // The entry is added only after ParseRules succeeded, so a throwing parse leaves the cache
        // untouched.
        _ruleTable.Add(text, siteRule);
        return siteRule;
      }
      catch (Exception exception)
      {
        // Any exception, not only a RuleException, becomes a message and a null result.
        message = exception.Message;
        return null;
      }
    }

    /// <summary>
    /// Cleanup and validation come first, so the fragment extractors can assume a single
    /// well-formed path block, at most one item block after it, and no whitespace.
    /// </summary>
    private static SiteRule ParseRules(string text)
    {
      text = ProcessRuleString(text);
      GetPathFragments(text, out string[] pathTexts);
      GetItemFragment(text, out string itemText);

      var pathRules = new List<IRule>();
      foreach (string pathText in pathTexts)
      {
        var pathRule = ParseRule(pathText);
        if (pathRule == null) throw new RuleException("Invalid rule notation. Sorry, we don't know what went wrong.");
        pathRules.Add(pathRule);
      }
      IRule itemRule = null;
      // Without an item rule, IsMatch(int) accepts every index.
      if (!string.IsNullOrWhiteSpace(itemText)) itemRule = ParseRule(itemText);

      return new SiteRule(pathRules, itemRule);
    }

    /// <summary>
    /// Runs the preprocessing steps in order; validation must follow repair because it only admits
    /// the single-symbol forms.
    /// </summary>
    private static string ProcessRuleString(string notation)
    {
      // Excise code literal strings
      notation = Prose.MaskCsCode(notation, true, true, false, false).Excise(notation);

      // Repair strings
      notation = RepairRuleNotation(notation);

      // Produce syntax errors
      notation = ValidateRuleNotation(notation);

      return notation;
    }

    /// <summary>
    /// Uppercases the text, swaps keywords and two-character operators for their single symbols,
    /// then strips all whitespace. Example: '{0; any}[1 to 5]' becomes '{0;?}[1~5]'. ' TO ' is
    /// replaced while its spaces are still present. MAXIMUM and INFINITY are replaced before MAX
    /// and INF, so no letters are left behind, and each of the four becomes the digits of
    /// int.MaxValue.
    /// </summary>
    private static string RepairRuleNotation(string notation)
    {
      var repaired = notation
        .ToUpperInvariant()
        .Replace("AND", AndOperator.ToString())
        .Replace("OR", OrOperator.ToString())
        .Replace("NOT", NotOperator.ToString())
        .Replace("ANY", AnyNumberSymbol.ToString())
        .Replace("ALL", AnyNumbersSymbol.ToString())
        .Replace(" TO ", RangeSymbol.ToString())
        .Replace(SequenceCode, SequenceSymbol.ToString())
        .Replace("<=", LessEqualOperator.ToString())
        .Replace(">=", MoreEqualOperator.ToString())
        .Replace("MAXIMUM", int.MaxValue.ToString())
        .Replace("INFINITY", int.MaxValue.ToString())
        .Replace("MAX", int.MaxValue.ToString())
        .Replace("INF", int.MaxValue.ToString())
        .RemoveWhiteSpace();

      // Raised for input that is empty after cleanup; the message quotes the text as it was before
      // repair.
      if (string.IsNullOrWhiteSpace(repaired))
        throw new RuleException("Rule notation has no meaningful content: '" + notation + "'");

      return repaired;
    }

    /// <summary>
    /// Only throws on bad input; the text is returned unchanged.
    /// </summary>
    private static string ValidateRuleNotation(string notation)
    {
      var state = new RuleNotationState();
      foreach (char c in notation)
        state.ConsumeNotationCharacter(c);
      state.ConsumeNotationEnd();

      return notation;
    }

    /// <summary>
    /// Relies on validation leaving one '{' and one '}', so the first of each bounds the path
    /// block. Example: '{0;1~3}[2]' yields the fragments '0' and '1~3'. When the brackets are
    /// adjacent, fragments is left null.
    /// </summary>
    private static void GetPathFragments(string text, out string[] fragments)
    {
      fragments = null;

      int index1 = text.IndexOf(PathOpenBracket);
      int index2 = text.IndexOf(PathCloseBracket);
      if (index1 + 1 == index2) return; //Empty path rules take priority
      text = text.Substring(index1 + 1, index2 - index1 - 1);
      fragments = text.Split(PathSeparator);

      foreach (string fragment in fragments)
      {
        if (string.IsNullOrWhiteSpace(fragment))
          throw new RuleException("Rule notation disallows empty rules");
      }
    }

    /// <summary>
    /// Leaves the fragment null when there is no item block or it is empty; otherwise it takes the
    /// text between the brackets. The index1 &gt; 0 test holds whenever the path block comes before
    /// the item block, as validation requires.
    /// </summary>
    private static void GetItemFragment(string text, out string fragment)
    {
      fragment = null;

      int index1 = text.IndexOf(ItemOpenBracket);
      int index2 = text.IndexOf(ItemCloseBracket);
      if (index1 < 0 && index2 < 0) return;
      if (index1 + 1 == index2) return;
      if (index1 > 0 && index2 > index1)
      {
        fragment = text.Substring(index1 + 1, index2 - index1 - 1);
        return;
      }

      throw new RuleException($"Rule notation demands that every '{ItemOpenBracket}' is followed by a closing '{ItemCloseBracket}'");
    }

    /// <summary>
    /// Finds a rule's top-level '|' and '&amp;' symbols and cuts the text at them. Operators inside
    /// parentheses are hidden by the mask, so in '(1|2)&amp;3' only the '&amp;' is found.
    /// </summary>
    private static void GetChainLinks(string text, out string[] rules, out char[] operators)
    {
      rules = null;
      operators = null;

      if (string.IsNullOrWhiteSpace(text))
        throw new RuleException("Rule notation disallows empty text.");

      // Find indices of operators
      var mask = Prose.MaskString(text, Prose.MaskPattern.Parentheses.WithDepthTracking());  //anything inside brackets takes priority over the operator!
      int[] indices = text.FindAll(mask, OrOperator, AndOperator);
      if (indices.IsNullOrEmpty())
      {
        rules = new[] { text };
        operators = new char[0];
        return;
      }
      rules = text.SplitAtIndex(indices, SplitOptions.SegmentsBetweenIndices);
      for (int i = 0; i < rules.Length; i++)
      {
        // Each link is trimmed and loses one layer of enclosing parentheses, so '(1|2)' becomes
        // '1|2', which ParseRule later splits again. A link that ends up empty throws.
        string bracketless = rules[i].Trim();
        if (bracketless.StartsWith("(") && bracketless.EndsWith(")"))
          bracketless = bracketless.Substring(1, bracketless.Length - 2).Trim();
        if (bracketless.Length == 0)
          throw new RuleException("Rule notation disallows consecutive boolean operators.");
        rules[i] = bracketless;
      }
      // operators[i] is the symbol found at indices[i] in the text; ParseChainRule places it
      // between links i and i+1.
      operators = new char[indices.Length];
      for (int i = 0; i < indices.Length; i++)
        operators[i] = text[indices[i]];
    }

    /// <summary>
    /// Recursive descent over one fragment. The checks run in a fixed order: single wildcard, plain
    /// integer, leading '!', top-level and/or chain, sequence, range, comma group, and finally a
    /// number with an optional comparison prefix. Earlier forms win, so '1~3|5' becomes a chain of
    /// a range and a number rather than a range.
    /// </summary>
    private static IRule ParseRule(string text)
    {
      if (string.IsNullOrWhiteSpace(text))
        throw new RuleException("Rule notation disallows empty rules");

      #region Easy-out check

      text = text.Trim();
      if (text.Length == 1)
      {
        switch (text[0])
        {
          case AnyNumbersSymbol:
            return new RuleAnyNumbers();
          case AnyNumberSymbol:
            return new RuleAnyNumber();
        }
      }
      // Fast path for bare numbers, parsed with invariant culture; '7' becomes RuleNumber(7).
      if (int.TryParse(text, System.Globalization.NumberStyles.Integer, System.Globalization.NumberFormatInfo.InvariantInfo, out int i))
      {
        if (i < 0)
          throw new RuleException("Negative integers are not allowed in rule notation.");
        return new RuleNumber(i);
      }

      #endregion

      // '!' negates everything after it, not just the next link: '!1|2' is parsed as the negation
      // of the whole chain '1|2'.
      if (text.StartsWith(NotOperator.ToString()))
      {
        text = text.Substring(1);

        var notRule = ParseRule(text);
        return new RuleNegate(notRule);
      }

      //Detect overt bracket groups encompassing the entire rule. These only serve to remove ambiguity and they can be safely removed.
      text = text.RemoveSurroundingBraces(RuleOpenBracket, RuleCloseBracket);

      // When every operator sits inside parentheses, no chain operators are found and parsing
      // continues with the forms below.
      if (text.Contains(OrOperator.ToString()) || text.Contains(AndOperator.ToString()))
      {
        GetChainLinks(text, out string[] chainRules, out char[] chainOperators);
        if (!chainOperators.IsNullOrEmpty())
          return ParseChainRule(chainRules, chainOperators);
      }
      // Sequences are tried before ranges and groups because a sequence also contains commas.
      if (text.Contains(SequenceSymbol.ToString())) 
        return ParseSequenceRule(text);
      if (text.Contains(RangeSymbol.ToString()))
        return ParseRangeRule(text);
      if (text.Contains(Separator.ToString()))
        return ParseGroupRule(text);
      return ParseNumberRule(text);
    }

    /// <summary>
    /// Accepts 'A~B' in either order and normalizes it. '5~2' becomes RuleRange(2, 5), '4~4'
    /// collapses to RuleNumber(4), and a range with both ends at int.MaxValue, written for instance
    /// 'max to inf', is refused.
    /// </summary>
    private static IRule ParseRangeRule(string text)
    {
      string[] items = text.Split(RangeSymbol);
      if (items.Length != 2)
        throw new RuleException("Rule notation demands that a range is defined by two integers only: 'A to B'");

      int n0 = ParseInteger(items[0]);
      int n1 = ParseInteger(items[1]);
      if (n0 == n1)
      {
        if (n0 == int.MaxValue && n1 == int.MaxValue)
          throw new RuleException($"Invalid range notation: {RuleOpenBracket}infinity to infinity{RuleCloseBracket}");
        return new RuleNumber(n0);
      }
      if (n0 < n1) 
        return new RuleRange(n0, n1);
      return new RuleRange(n1, n0);
    }

    /// <summary>
    /// Parses 'a,b,c' as a set of indices, dropping repeats while keeping first-seen order: '3,1,3'
    /// gives [3, 1]. If only one distinct value remains, as in '2,2', a RuleNumber is returned
    /// instead of a group.
    /// </summary>
    private static IRule ParseGroupRule(string text)
    {
      string[] fragments = text.Split(Separator);

      var indices = new List<int>();
      for (int i = 0; i <= fragments.Length - 1; i++)
      {
        var n = ParseInteger(fragments[i]);
        if (!indices.Contains(n))
          indices.Add(n);
      }

      if (indices.Count == 0) throw new RuleException("Rule notation disallows the usage of empty sub-rules");
      if (indices.Count == 1) return new RuleNumber(indices[0]);
      return new RuleGroup(indices);
    }

    /// <summary>
    /// Reads 'a,b,…,limit'. Numbers before the ellipsis go into indices, and at most one number may
    /// follow it, as the last element, to become the limit. '0,2,…,10' yields indices [0, 2] and
    /// limit 10, while '0,2,…' keeps the limit at int.MaxValue. A typed '...' was already turned
    /// into '…' during repair.
    /// </summary>
    private static IRule ParseSequenceRule(string text)
    {
      string[] fragments = text.Split(new[] { Separator }, StringSplitOptions.RemoveEmptyEntries);

      var indices = new List<int>();
      var limit = int.MaxValue;
      var hitSequenceSymbol = false; //once we encounter the three dots we will no longer be gathering indices.
      for (int i = 0; i <= fragments.Length - 1; i++)
      {
        var fragment = fragments[i].Trim();

        if (string.IsNullOrEmpty(fragment))
          throw new RuleException("Sequence notation does not allow for empty elements.");

        // The ellipsis must stand alone between commas, so a fragment such as '2…' or '…10'
        // throws.
        if (fragment.Contains(SequenceSymbol.ToString()))
        {
          if (fragment.Length != 1) throw new RuleException("Sequence notation requires that ellipsis are surrounded by commas: ',... ,'.");
          hitSequenceSymbol = true;
        }
        else
        {
          int index = ParseInteger(fragment);
          if (hitSequenceSymbol)
          {
            limit = index;
            if (i < fragments.Length - 1) throw new RuleException("Rule notation disallows the use of more than one sequence limit.");
          }
          else indices.Add(index);
        }
      }

      // At least two numbers must come before the ellipsis, so '5,…' is refused.
      if (indices.Count < 2)
        throw new RuleException("Sequence notation requires at least two numbers before the ellipsis.");

      return new RuleSequence(indices, limit);
    }

    /// <summary>
    /// Builds a RuleChain from the link texts, each parsed recursively, and one RuleOperator per
    /// gap between links, so the operator list is one shorter than the chain. An operator other
    /// than '&amp;' or '|' throws.
    /// </summary>
    private static IRule ParseChainRule(string[] ruleTexts, char[] operatorTexts)
    {
      //Parse individual chain links
      var chain = new List<IRule>();
      var conjunctives = new List<RuleOperator>();
      for (int i = 0; i <= ruleTexts.Length - 1; i++)
      {
        IRule rule = ParseRule(ruleTexts[i]);
        chain.Add(rule);
        if (i > 0)
        {
          switch (operatorTexts[i - 1])
          {
            case AndOperator:
              conjunctives.Add(RuleOperator.Conjunction);
              break;
            case OrOperator:
              conjunctives.Add(RuleOperator.Disjunction);
              break;
            default:
              throw new RuleException($"Unknown rule operator: '{operatorTexts[i - 1]}'");
          }
        }
      }
      return new RuleChain(chain, conjunctives);
    }

    /// <summary>
    /// Turns a comparison prefix into a range over non-negative indices. '&lt;5' gives 0 to 4, '≤5'
    /// gives 0 to 5, '&gt;5' gives 6 to int.MaxValue, '≥5' gives 5 to int.MaxValue, and no prefix
    /// gives RuleNumber(5).
    /// </summary>
    private static IRule ParseNumberRule(string text)
    {
      var modifier = ParseRangeNotation(text, out text);

      int index = ParseInteger(text);
      switch (modifier)
      {
        case RangeNotation.Normal:
          return new RuleNumber(index);
        case RangeNotation.SmallerThan:
          return new RuleRange(0, index - 1);
        case RangeNotation.SmallerThanOrEqual:
          return new RuleRange(0, index);
        case RangeNotation.LargerThan:
          return new RuleRange(index + 1, int.MaxValue);
        case RangeNotation.LargerThanOrEqual:
          return new RuleRange(index, int.MaxValue);
        default:
          throw new ArgumentException();
      }
    }

    /// <summary>
    /// Parses through Maths.Parse and rejects failures and negatives with a RuleException. Used for
    /// every number inside ranges, groups, sequences and comparisons.
    /// </summary>
    private static int ParseInteger(string text)
    {
      // Although THIS approach does not allow for the creation of a rule that allows for the use of negative integers.
      // Such usage is deemed such an exception that they have simply been omitted from the language.
      // Anyone needing this should simply create a function that offsets a number until it reaches zero or append the 
      // rule with an offset number and rely upon grafting to add offsets as needed.
      if (!Maths.Parse(text, out int n))
        throw new RuleException("Invalid number encountered in range notation: " + text);

      if (n < 0)
        throw new RuleException("Rule notation disallows the use of negative numbers.");
      
      return n;
    }

    /// <summary>
    /// Strips a single leading comparison symbol, reports which one it was and hands back the rest,
    /// which must not be empty. The '&lt;=' and '&gt;=' wording in the messages refers to the
    /// spellings that repair turned into '≤' and '≥'.
    /// </summary>
    private static RangeNotation ParseRangeNotation(string text, out string modifiedText)
    {
      text = text.Trim();
      if (text[0] == LessEqualOperator)
      {
        modifiedText = text.Substring(1);
        if (string.IsNullOrEmpty(modifiedText)) throw new RuleException("Rule notation demands that the '<=' operator always precedes a number.");
        return RangeNotation.SmallerThanOrEqual;
      }
      if (text[0] == MoreEqualOperator)
      {
        modifiedText = text.Substring(1);
        if (string.IsNullOrEmpty(modifiedText)) throw new RuleException("Rule notation demands that the '>=' operator always precedes a number.");
        return RangeNotation.LargerThanOrEqual;
      }
      if (text[0] == LessOperator)
      {
        modifiedText = text.Substring(1);
        if (string.IsNullOrEmpty(modifiedText)) throw new RuleException($"Rule notation demands that the '{LessOperator}' operator always precedes a number.");
        return RangeNotation.SmallerThan;
      }
      if (text[0] == MoreOperator)
      {
        modifiedText = text.Substring(1);
        if (string.IsNullOrEmpty(modifiedText)) throw new RuleException($"Rule notation demands that the '{MoreOperator}' operator always precedes a number.");
        return RangeNotation.LargerThan;
      }
      modifiedText = text;
      return RangeNotation.Normal;
    }
    #endregion

    #region identity

    /// <summary>
    /// One rule per path level, in order; an empty list means any path matches.
    /// </summary>
    private readonly List<IRule> _pathRules;
    private readonly IRule _itemRule;

    /// <summary>
    /// The path rules are copied into a private list, and a null sequence counts as none.
    /// </summary>
    public SiteRule(IEnumerable<IRule> pathRules, IRule indexRule)
    {
      _pathRules = new List<IRule>();
      if (pathRules != null)
        _pathRules.AddRange(pathRules);

      _itemRule = indexRule;

      // Check for variable length lists:
      IsVariableLength = false;
      // IsVariableLength becomes true at the first '*' rule; the return only ends the constructor
      // early, since nothing follows the loop.
      foreach (var rule in _pathRules)
      {
        switch (rule)
        {
          case RuleAnyNumbers _:
            IsVariableLength = true;
            return;
        }
      }
    }
    #endregion

    #region properties

    public int PathRuleCount => _pathRules.Count;

    public bool HasPathRules => PathRuleCount > 0;

    public bool HasItemRule => _itemRule != null;

    /// <summary>
    /// True when some path rule is '*', so the path length may differ from PathRuleCount.
    /// </summary>
    public bool IsVariableLength { get; }
    #endregion

    #region methods

    /// <summary>
    /// Both parts must match; the path test runs first and short-circuits.
    /// </summary>
    public bool IsMatch(Path path, int item) => IsMatch(path) && IsMatch(item);

    public bool IsMatch(int item)
    {
      if (_itemRule == null) return true;
      return _itemRule.Apply(item);
    }

    /// <summary>
    /// Handles common shapes directly, where a lone '*' matches every path and a lone '?' only
    /// single-level paths. It then rejects length mismatches before the recursive walk. Without a
    /// '*', each rule consumes exactly one path element, so the counts must agree.
    /// </summary>
    public bool IsMatch(Path path)
    {
      if (path == null) throw new ArgumentNullException(nameof(path));
      if (_pathRules.Count == 0) return true;
      if (_pathRules.Count == 1)
      {
        switch (_pathRules[0])
        {
          case RuleAnyNumbers _:
            return true;
          case RuleAnyNumber _:
            return path.Length == 1;
        }
      }

      if (!IsVariableLength && _pathRules.Count != path.Length) return false;

      return IsMatch(path, 0, 0);
    }

    /// <summary>
    /// Backtracking matcher: ordinary rules advance ruleIndex and pathIndex together, while a '*'
    /// rule lets the remaining rules start at each later path position in turn. Running out of
    /// rules counts as a match only when the path is used up too.
    /// </summary>
    private bool IsMatch(Path path, int pathIndex, int ruleIndex)
    {
      if (ruleIndex >= _pathRules.Count) return pathIndex >= path.Length;

      switch (_pathRules[ruleIndex])
      {
        case RuleAnyNumbers _:
          //This is one of those rare places where I get to use a do-while loop :-)
          if (ruleIndex == _pathRules.Count - 1) return true; //goes to all the way to the end!
          // The '*' absorbs zero elements on the first pass and one more on each later pass.
          // Example: with rules {0;*;3} and path {0;1;2;3}, rule 2 is tried at elements 1, 2 and
          // 3. Once it accepts element 3, the next call sees ruleIndex 3 and pathIndex 4 and
          // succeeds.
          do
          {
            if (IsMatch(path, pathIndex, ruleIndex + 1)) return true;
            pathIndex++;
          }
          while (pathIndex < path.Length);
          return false;
        default:
          // An ordinary rule with no path element left fails; otherwise it must accept the current
          // element before the walk moves on.
          if (pathIndex >= path.Length) return false;
          if (!_pathRules[ruleIndex].Apply(path[pathIndex])) return false;
          return IsMatch(path, pathIndex + 1, ruleIndex + 1);
      }
    }
    #endregion
  }
}
