using System.Collections.Generic;
using System.Text.RegularExpressions;
using Rhino.Runtime.Code.Text;

namespace Rhino.Runtime.Code.Editor.Models
{
  /// <summary>
  /// Extended criteria that adds whole-word search/replace.
  /// </summary>
  public class SearchTrayCriteria : TextSearchReplaceCriteria, System.IEquatable<SearchTrayCriteria>
  {
    /// <summary>
    /// Regex word boundary pattern.<para/>
    /// Used for whole-word search/replace.
    /// </summary>
    protected const string REGEX_WORD_BOUNDARY = @"\b";

    /// <summary>
    /// A criteria that will match anything or nothing.
    /// </summary>
    public static SearchTrayCriteria Any { get; } = new SearchTrayCriteria(new Regex(string.Empty), string.Empty, false, false, true);

    /// <summary>
    /// A criteria that will match nothing.
    /// </summary>
    public static SearchTrayCriteria None { get; } = new SearchTrayCriteria();

    /// <summary>
    /// Whether or not the search terms should be considered whole words.
    /// </summary>
    public bool IsWholeWord { get; }

    /// <summary>
    /// Whether or not the criteria has a search term.
    /// </summary>
    public bool HasSearchTerm => ! string.IsNullOrWhiteSpace(this.SearchTerm);

    /// <summary>
    /// Whether or not the search should only consider the active Script.
    /// </summary>
    public bool IsActiveScriptOnly { get; } = true;

    /// <summary>
    /// Infrastructure.
    /// </summary>
    protected SearchTrayCriteria() {}

    /// <summary>
    /// Creates a new instance using the specified arguments.
    /// </summary>
    /// <param name="searchTerm"></param>
    /// <param name="replaceTerm"></param>
    /// <param name="isCaseSensitive"></param>
    /// <param name="isWholeWord"></param>
    /// <param name="isActiveScriptOnly"></param>
    public SearchTrayCriteria(string searchTerm, string replaceTerm, bool isCaseSensitive = false, bool isWholeWord = false, bool isActiveScriptOnly = true)
      : base(searchTerm, replaceTerm, isCaseSensitive)
    {
      this.IsWholeWord = isWholeWord;
      this.IsActiveScriptOnly = isActiveScriptOnly;
    }

    /// <summary>
    /// Creates a new instance using the specified arguments.
    /// </summary>
    /// <param name="regex"></param>
    /// <param name="replaceTerm"></param>
    /// <param name="isCaseSensitive"></param>
    /// <param name="isWholeWord"></param>
    /// <param name="isActiveScriptOnly"></param>
    public SearchTrayCriteria(Regex regex, string replaceTerm, bool isCaseSensitive = false, bool isWholeWord = false, bool isActiveScriptOnly = true)
      : base(regex, replaceTerm, isCaseSensitive)
    {
      this.IsWholeWord = isWholeWord;
      this.IsActiveScriptOnly = isActiveScriptOnly;
    }

    /// <summary>
    /// Whether or not this criteria is for the same search as another.<para/>
    /// Ignores replacement values.
    /// </summary>
    public bool IsSameSearchAs(SearchTrayCriteria other)
    {
      // Compares the search-defining settings only, so two criteria that differ just in their
      // replacement term count as the same search. Throws if other is null.
      return this.IsRegex == other.IsRegex
          && this.IsCaseSensitive == other.IsCaseSensitive
          && this.SearchTerm == other.SearchTerm
          && this.IsWholeWord == other.IsWholeWord
          && this.IsActiveScriptOnly == other.IsActiveScriptOnly;
    }

    /// <summary>
    /// Attempts to return a new instance equal to this minus any search/replace stipulations.
    /// </summary>
    public bool TryWithNoSearchReplace(out SearchTrayCriteria criteria) => this.TryWithSearchReplace(string.Empty, string.Empty, out criteria);

    /// <summary>
    /// Attempts to return a new instance equal to this with the specified search/replace terms.
    /// </summary>
    public bool TryWithSearchReplace(string searchTerm, string replaceTerm, out SearchTrayCriteria criteria)
    {
      // Cleared first so every false return leaves the out value null.
      criteria = null;

      // Any exception while building the new criteria is swallowed and reported as false.
      try
      {
        if (this.IsRegex)
        {
          // A regex criteria keeps regex mode only if the new term parses; an invalid pattern
          // fails the whole attempt rather than falling back to plain text.
          if (searchTerm.TryToRegex(out var regex))
          {
            criteria = new SearchTrayCriteria(regex, replaceTerm, this.IsCaseSensitive, this.IsWholeWord, this.IsActiveScriptOnly);
          }
          else
          {
            return false;
          }
        }
        else
        {
          criteria = new SearchTrayCriteria(searchTerm, replaceTerm, this.IsCaseSensitive, this.IsWholeWord, this.IsActiveScriptOnly);
        }

        return true;
      }
      catch  {}

      return false;
    }

    /// <summary>
    /// Attempts to return a new instance equal to this with the specified regex setting.
    /// </summary>
    public bool TryWithRegex(bool isRegex, out SearchTrayCriteria criteria)
    {
      criteria = null;

      try
      {
        if (isRegex)
        {
          // Switching to regex mode fails when the current plain search term is not a valid
          // pattern, and this instance stays unchanged.
          if (this.SearchTerm.TryToRegex(out var regex))
          {
            criteria = new SearchTrayCriteria(regex, this.ReplaceTerm, this.IsCaseSensitive, this.IsWholeWord, this.IsActiveScriptOnly);
          }
          else
          {
            return false;
          }
        }
        else
        {
          // Turning regex off keeps the term text as is, so a pattern becomes a literal search for
          // its own characters.
          criteria = new SearchTrayCriteria(this.SearchTerm, this.ReplaceTerm, this.IsCaseSensitive, this.IsWholeWord, this.IsActiveScriptOnly);
        }

        return true;
      }
      catch  {}

      return false;
    }

    /// <summary>
    /// Attempts to return a new instance equal to this with the specified case sensitive setting.
    /// </summary>
    public bool TryWithCaseSensitive(bool isCaseSensitive, out SearchTrayCriteria criteria)
    {
      criteria = null;

      try
      {
        if (this.IsRegex)
        {
          // The term is parsed again because every criteria is immutable and a changed setting
          // means building a new instance.
          if (this.SearchTerm.TryToRegex(out var regex))
          {
            criteria = new SearchTrayCriteria(regex, this.ReplaceTerm, isCaseSensitive, this.IsWholeWord, this.IsActiveScriptOnly);
          }
          else
          {
            return false;
          }
        }
        else
        {
          criteria = new SearchTrayCriteria(this.SearchTerm, this.ReplaceTerm, isCaseSensitive, this.IsWholeWord, this.IsActiveScriptOnly);
        }

        return true;
      }
      catch  {}

      return false;
    }

    /// <summary>
    /// Attempts to return a new instance equal to this with the specified whole word setting.
    /// </summary>
    public bool TryWithWholeWord(bool isWholeWord, out SearchTrayCriteria criteria)
    {
      criteria = null;

      try
      {
        if (this.IsRegex)
        {
          // Whole-word is stored as a flag only; the word boundaries are added later in
          // GetSearchTerm, so the stored term stays as the user typed it.
          if (this.SearchTerm.TryToRegex(out var regex))
          {
            criteria = new SearchTrayCriteria(regex, this.ReplaceTerm, this.IsCaseSensitive, isWholeWord, this.IsActiveScriptOnly);
          }
          else
          {
            return false;
          }
        }
        else
        {
          criteria = new SearchTrayCriteria(this.SearchTerm, this.ReplaceTerm, this.IsCaseSensitive, isWholeWord, this.IsActiveScriptOnly);
        }

        return true;
      }
      catch  {}

      return false;
    }

    /// <summary>
    /// Attempts to return a new instance equal to this with the specified active script settings.
    /// </summary>
    public bool TryWithActiveScriptOnly(bool isActiveScriptOnly, out SearchTrayCriteria criteria)
    {
      criteria = null;

      try
      {
        if (this.IsRegex)
        {
          if (this.SearchTerm.TryToRegex(out var regex))
          {
            // Only the scope flag changes; search, replace, case and whole-word settings are
            // carried over unchanged.
            criteria = new SearchTrayCriteria(regex, this.ReplaceTerm, this.IsCaseSensitive, this.IsWholeWord, isActiveScriptOnly);
          }
          else
          {
            return false;
          }
        }
        else
        {
          criteria = new SearchTrayCriteria(this.SearchTerm, this.ReplaceTerm, this.IsCaseSensitive, this.IsWholeWord, isActiveScriptOnly);
        }

        return true;
      }
      catch  {}

      return false;
    }

    /// <inheritdoc/>
    public override bool Matches(string text) => TextSearchCriteria.Matches(this.ToSearchCriteria(), text);

    /// <inheritdoc/>
    public override IEnumerable<TextSearchMatch> GetMatches(string text) => TextSearchCriteria.GetMatches(this, this.ToSearchCriteria(), text);

    /// <inheritdoc/>
    public override bool TryReplace(string text, TextSearchMatch match, out string xformed) => TextSearchReplaceCriteria.TryReplace(this.ToSearchReplaceCriteria(), text, match, out xformed);

    /// <inheritdoc/>
    public TextSearchCriteria ToSearchCriteria()
    {
      // A blank or whitespace-only term yields a criteria that matches nothing, not one that
      // matches everywhere.
      if (string.IsNullOrWhiteSpace(this.SearchTerm))
        return TextSearchCriteria.None;

      var isSearch = this.GetSearchTerm(out var isRegex);
      // If the built pattern fails to parse, it falls back to a literal search of that same text,
      // boundaries included.
      if (isRegex && isSearch.TryToRegex(out var regex))
      {
        return new TextSearchCriteria(regex, this.IsCaseSensitive);
      }
      else
      {
        return new TextSearchCriteria(isSearch, this.IsCaseSensitive);
      }
    }

    /// <summary>
    /// Returns an instance that has no search/replace function.
    /// </summary>
    protected TextSearchReplaceCriteria ToSearchReplaceCriteria()
    {
      // Replacement is built from the same rewritten term as searching, so replacements hit
      // exactly the spans that were found.
      if (string.IsNullOrWhiteSpace(this.SearchTerm))
        return TextSearchReplaceCriteria.None;

      var isSearch = this.GetSearchTerm(out var isRegex);
      if (isRegex && isSearch.TryToRegex(out var regex))
      {
        return new TextSearchReplaceCriteria(regex, this.ReplaceTerm, this.IsCaseSensitive);
      }
      else
      {
        return new TextSearchReplaceCriteria(isSearch, this.ReplaceTerm, this.IsCaseSensitive);
      }
    }

    /// <summary>
    /// Returns the parsed search term, considering whole word setting.
    /// </summary>
    protected string GetSearchTerm(out bool isRegex)
    {
      var search = this.SearchTerm;
      isRegex = this.IsRegex;

      if (this.IsWholeWord)
      {
        // Whole-word always forces regex mode, even for a plain term, since word boundaries need a
        // regex.
        isRegex = true;
        // A plain term is escaped before wrapping, so "a.b" becomes \ba\.b\b; a regex term is
        // wrapped as typed.
        search = REGEX_WORD_BOUNDARY + (this.IsRegex ? search : Regex.Escape(search)) + REGEX_WORD_BOUNDARY;
      }

      return search;
    }

    /// <inheritdoc/>
    public bool Equals(SearchTrayCriteria other)
    {
      if (other is null) return false;

      // Both whole-word and scope flags take part in equality, unlike IsSameSearchAs, which
      // ignores the replacement term.
      return base.Equals(other) && IsWholeWord == other.IsWholeWord && IsActiveScriptOnly == other.IsActiveScriptOnly;
    }

    /// <inheritdoc/>
    public override bool Equals(ITextSearchCriteria other)
    {
      if (other is SearchTrayCriteria specific)
        return this.Equals(specific);
      // A base-type criteria is compared by base rules only, so the result may differ when the
      // arguments are swapped.
      return base.Equals(other);
    }
  }
}
