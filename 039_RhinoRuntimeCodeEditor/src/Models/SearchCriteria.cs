/*
 * Extends the text search/replace criteria with a whole-word option. Each TryWith method leaves
 * this instance unchanged and builds a new one that copies the current settings with one setting
 * changed. It returns false instead of throwing when that instance cannot be built. Before
 * matching, GetSearchTerm folds the whole-word option into a regular expression. ToSearchCriteria
 * or ToSearchReplaceCriteria then pass the result to the base TextSearchCriteria helpers. Equality
 * and serialization add IsWholeWord to what the base class compares and stores.
 */
#region Using Directives

using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;

using Rhino.Runtime.Code.Text;
using Rhino.Runtime.Code.Serialization;

#endregion

// ReSharper disable once CheckNamespace
namespace Rhino.Runtime.Code.Editor.Models
{
  public class SearchCriteria : TextSearchReplaceCriteria, IEquatable<SearchCriteria>
  {
    /// <summary>
    /// Any wraps an empty regular expression with an empty replace term and both options off. None
    /// keeps the defaults of the serialization constructor.
    /// </summary>
    public static SearchCriteria Any { get; } = new SearchCriteria(new Regex(string.Empty), string.Empty, isCaseSensitive:false, isWholeWord:false);
    public static SearchCriteria None { get; } = new SearchCriteria();

    protected const string REGEX_WORD_BOUNDARY = @"\b";

    public bool IsWholeWord { get; protected set; }

    [DataConstructor]
    protected SearchCriteria() { }

    public SearchCriteria(string searchTerm, string replaceTerm, bool isCaseSensitive = false, bool isWholeWord = false)
      : base(searchTerm, replaceTerm, isCaseSensitive)
    {
      IsWholeWord = isWholeWord;
    }

    public SearchCriteria(Regex regex, string replaceTerm, bool isCaseSensitive = false, bool isWholeWord = false)
      : base(regex, replaceTerm, isCaseSensitive)
    {
      IsWholeWord = isWholeWord;
    }

    /// <summary>
    /// Only the settings that affect which text is found are compared. The replace term is ignored,
    /// so criteria that differ only in their replacement count as the same search.
    /// </summary>
    public bool IsSameSearchAs(SearchCriteria other)
    {
      return
        IsRegex == other.IsRegex &&
        IsCaseSensitive == other.IsCaseSensitive &&
        SearchTerm == other.SearchTerm &&
        IsWholeWord == other.IsWholeWord;
    }

    public bool TryWithNoSearch(out SearchCriteria criteria)
    {
      return TryWithSearch(string.Empty, out criteria);
    }

    /// <summary>
    /// In regex mode the new term must parse as a regular expression; otherwise the method returns
    /// false and criteria stays null. Any exception while building the new instance also becomes
    /// false.
    /// </summary>
    public bool TryWithSearch(string searchTerm, out SearchCriteria criteria)
    {
      criteria = null;
      try
      {
        if (IsRegex)
        {
          if (searchTerm.TryToRegex(out var regex))
          {
            criteria = new SearchCriteria(
              regex,
              ReplaceTerm,
              IsCaseSensitive,
              IsWholeWord);
          }
          else
          {
            return false;
          }
        }
        else
        {
          criteria = new SearchCriteria(
            searchTerm, 
            ReplaceTerm,
            IsCaseSensitive, 
            IsWholeWord);
        }
        
        return true;
      }
      catch
      {
        // ignored
      }

      return false;
    }

    public bool TryWithNoReplace(out SearchCriteria criteria)
    {
      return TryWithReplace(string.Empty, out criteria);
    }

    /// <summary>
    /// When regex mode is on, the current SearchTerm is parsed again, so a stored term that no
    /// longer parses makes even a replace-only change fail.
    /// </summary>
    public bool TryWithReplace(string replaceTerm, out SearchCriteria criteria)
    {
      criteria = null;
      try
      {
        if (IsRegex)
        {
          if (SearchTerm.TryToRegex(out var regex))
          {
            criteria = new SearchCriteria(
              regex,
              replaceTerm,
              IsCaseSensitive, 
              IsWholeWord);
          }
          else
          {
            return false;
          }
        }
        else
        {
          criteria = new SearchCriteria(
            SearchTerm,
            replaceTerm,
            IsCaseSensitive, 
            IsWholeWord);
        }

        return true;
      }
      catch
      {
        // ignored
      }

      return false;
    }

    public bool TryWithNoSearchReplace(out SearchCriteria criteria)
    {
      return TryWithSearchReplace(string.Empty, string.Empty, out criteria);
    }

    /// <summary>
    /// Both terms are replaced at once. In regex mode only the search term has to parse.
    /// </summary>
    public bool TryWithSearchReplace(string searchTerm, string replaceTerm, out SearchCriteria criteria)
    {
      criteria = null;
      try
      {
        if (IsRegex)
        {
          if (searchTerm.TryToRegex(out var regex))
          {
            criteria = new SearchCriteria(
              regex,
              replaceTerm,
              IsCaseSensitive,
              IsWholeWord);
          }
          else
          {
            return false;
          }
        }
        else
        {
          criteria = new SearchCriteria(searchTerm, replaceTerm, IsCaseSensitive, IsWholeWord);
        }

        return true;
      }
      catch
      {
        // ignored
      }

      return false;
    }

    /// <summary>
    /// isRegex picks the constructor. With true, SearchTerm must parse as a regex; with false, a
    /// plain-text criteria is built from the same term.
    /// </summary>
    public bool TryWithRegex(bool isRegex, out SearchCriteria criteria)
    {
      criteria = null;
      try
      {
        if (isRegex)
        {
          if (SearchTerm.TryToRegex(out var regex))
          {
            criteria = new SearchCriteria(
              regex,
              ReplaceTerm,
              IsCaseSensitive,
              IsWholeWord);
          }
          else
          {
            return false;
          }
        }
        else
        {
          criteria = new SearchCriteria(
            SearchTerm,
            ReplaceTerm,
            IsCaseSensitive,
            IsWholeWord);
        }
        return true;
      }
      catch
      {
        // ignored
      }
      return false;
    }

    /// <summary>
    /// Only the case flag changes. The regex path still needs the current term to parse.
    /// </summary>
    public bool TryWithCaseSensitive(bool isCaseSensitive, out SearchCriteria criteria)
    {
      criteria = null;
      try
      {
        if (IsRegex)
        {
          if (SearchTerm.TryToRegex(out var regex))
          {
            criteria = new SearchCriteria(
              regex,
              ReplaceTerm,
              isCaseSensitive,
              IsWholeWord);
          }
          else
          {
            return false;
          }
        }
        else
        {
          criteria = new SearchCriteria(
            SearchTerm,
            ReplaceTerm,
            isCaseSensitive,
            IsWholeWord);
        }
        return true;
      }
      catch
      {
        // ignored
      }
      return false;
    }

    /// <summary>
    /// Only the whole-word flag changes. It is applied at match time by GetSearchTerm, not when the
    /// instance is built.
    /// </summary>
    public bool TryWithWholeWord(bool isWholeWord, out SearchCriteria criteria)
    {
      criteria = null;
      try
      {
        if (IsRegex)
        {
          if (SearchTerm.TryToRegex(out var regex))
          {
            criteria = new SearchCriteria(
              regex,
              ReplaceTerm,
              IsCaseSensitive,
              isWholeWord);
          }
          else
          {
            return false;
          }
        }
        else
        {
          criteria = new SearchCriteria(SearchTerm,
            ReplaceTerm, 
            IsCaseSensitive, 
            isWholeWord);
        }
        return true;
      }
      catch
      {
        // ignored
      }
      return false;
    }

    /// <summary>
    /// Matches uses only the search settings. GetMatches goes through ToSearchReplaceCriteria, so
    /// the replace term is passed along as well.
    /// </summary>
    public override bool Matches(string text)
    {
      var criteria = ToSearchCriteria();
      return TextSearchCriteria.Matches(criteria, text);
    }

    public override IEnumerable<TextSearchMatch> GetMatches(string text)
    {
      var criteria = ToSearchReplaceCriteria();
      return TextSearchCriteria.GetMatches(criteria, text);
    }

    public TextSearchCriteria ToSearchCriteria()
    {
      // An empty search term gives the None criteria instead of an empty pattern.
      if (string.IsNullOrEmpty(SearchTerm))
        return TextSearchCriteria.None;

      string search = GetSearchTerm(out var isRegex);
      // If the final term does not parse as a regex, the search falls back to plain text with that
      // same string.
      return isRegex && search.TryToRegex(out var expression)
        ? new TextSearchCriteria(expression, IsCaseSensitive)
        : new TextSearchCriteria(search, IsCaseSensitive);
    }

    protected TextSearchReplaceCriteria ToSearchReplaceCriteria()
    {
      if (string.IsNullOrEmpty(SearchTerm))
        return TextSearchReplaceCriteria.None;

      string search = GetSearchTerm(out var isRegex);
      return isRegex && search.TryToRegex(out var expression)
        ? new TextSearchReplaceCriteria(expression, ReplaceTerm, IsCaseSensitive)
        : new TextSearchReplaceCriteria(search, ReplaceTerm, IsCaseSensitive);
    }

    /// <summary>
    /// Whole word forces regex mode. A plain term is escaped first, then \b is added at each end
    /// whose character is a word character, because a one-character string matches \b only in that
    /// case. For example, "foo" becomes "\bfoo\b". ".foo" escapes to "\.foo", which starts with a
    /// backslash, so only the end gets a boundary: "\.foo\b".
    /// </summary>
    protected string GetSearchTerm(out bool isRegex)
    {
      string search = SearchTerm;
      isRegex = IsRegex;
      if (IsWholeWord)
      {
        isRegex = true;
        string regex = IsRegex ? search : Regex.Escape(search);
        // An empty term gets no boundaries but is still returned with isRegex set to true.
        if (regex.Length > 0)
        {
          regex = Regex.IsMatch(regex[0].ToString(), REGEX_WORD_BOUNDARY) ? REGEX_WORD_BOUNDARY + regex : regex;
          regex = Regex.IsMatch(regex[regex.Length - 1].ToString(), REGEX_WORD_BOUNDARY) ? regex + REGEX_WORD_BOUNDARY : regex;
          search = regex;
        }
      }
      return search;
    }

    #region IEquatable

    /// <summary>
    /// Null, or a different whole-word flag, makes the criteria unequal. Everything else is
    /// compared by the base class's ITextSearchCriteria overload.
    /// </summary>
    public bool Equals(SearchCriteria other)
    {
      if (other is null)
        return false;
      return
        base.Equals((ITextSearchCriteria) other) &&
        IsWholeWord == other.IsWholeWord;
    }

    /// <summary>
    /// Any SearchCriteria is routed to the typed overload so the whole-word flag is compared. Other
    /// criteria types get only the base comparison.
    /// </summary>
    public override bool Equals(ITextSearchCriteria other)
    {
      return ReferenceEquals(other, this) ||
             (other is SearchCriteria criteria ? Equals(criteria) : base.Equals(other));
    }

    #endregion

    #region ISerializable

    public override void Read(IReader reader)
    {
      base.Read(reader);

      // A missing "isWholeWord" key keeps the current value. This matches Write, which writes the
      // key only when the flag is true.
      if (reader.TryReadBoolean("isWholeWord", out var isWholeWord))
        IsWholeWord = isWholeWord;
    }

    public override void Write(IWriter writer)
    {
      base.Write(writer);

      if (IsWholeWord)
        writer.WriteBoolean("isWholeWord", IsWholeWord);
    }

    #endregion
  }
}
