using Rhino.Runtime.Code.Text;

using System.Text.RegularExpressions;

#pragma warning disable CA1034

namespace RhinoCodeEditor.Editor
{
  /// <summary>
  /// Represents search criteria for evaluating or comparing values within the explorer tray.
  /// </summary>
  /// <remarks>
  /// This class encapsulates all the logic necessary for creating and managing search criteria
  /// used in the explorer tray. It extends the <see cref="TextSearchCriteria"/> provided by the
  /// <c>Rhino.Runtime.Code.Text</c> namespace, and is tailored to support the unique requirements
  /// and features of the explorer tray module.
  /// </remarks>
  internal sealed class ExplorerTrayCriteria : TextSearchCriteria
  {
    #region · Static Properties ·

    /// <summary>
    /// Represents the default criteria, which matches any pattern.
    /// </summary>
    public static ExplorerTrayCriteria Any { get; } = new ExplorerTrayCriteria(new Regex(string.Empty));

    /// <summary>
    /// Represents an empty criteria, which matches nothing.
    /// </summary>
    public static ExplorerTrayCriteria None { get; } = new ExplorerTrayCriteria();

    #endregion

    #region · Constructors ·

    /// <summary>
    /// Represents a default criteria, which does not contain any search term.
    /// </summary>
    private ExplorerTrayCriteria() { }

    /// <summary>
    /// Initializes a new instance of the <see cref="ExplorerTrayCriteria"/> class
    /// using the specified search term and optional case sensitivity setting.
    /// </summary>
    /// <param name="searchTerm">The search term to be used for the search criteria.</param>
    /// <param name="isCaseSensitive">
    /// A boolean value indicating whether the search should be case-sensitive.
    /// Defaults to <see langword="false"/> if not specified.
    /// </param>
    public ExplorerTrayCriteria(string searchTerm, bool isCaseSensitive = false)
      : base(searchTerm, isCaseSensitive) { }

    /// <summary>
    /// Initializes a new instance of the <see cref="ExplorerTrayCriteria"/> class
    /// using the specified regex pattern and optional case sensitivity setting.
    /// </summary>
    /// <param name="regex">The regex pattern to be used for the search criteria.</param>
    /// <param name="isCaseSensitive">
    /// A boolean value indicating whether the search should be case-sensitive.
    /// Defaults to <see langword="false"/> if not specified.
    /// </param>
    public ExplorerTrayCriteria(Regex regex, bool isCaseSensitive = false)
      : base(regex, isCaseSensitive) { }

    #endregion

    #region · Copy Methods ·

    /// <summary>
    /// Attempts to create a copy of the current search criteria without any search term.
    /// </summary>
    /// <param name="criteria">
    /// When this method returns, contains the new instance of <see cref="ExplorerTrayCriteria"/> with no search term,
    /// if the operation is successful; otherwise, this parameter is <see langword="null"/>.
    /// </param>
    /// <returns>
    /// <see langword="true"/> if the operation is successful and a new criteria instance is created;
    /// otherwise, <see langword="false"/>.
    /// </returns>
    public bool TryWithNoSearch(out ExplorerTrayCriteria criteria)
    {
      // Keeps the current regex mode and case setting. In regex mode, the empty term still has to
      // pass TryToRegex.
      return TryWithSearch(string.Empty, out criteria);
    }

    /// <summary>
    /// Attempts to create a copy of the current search criteria with the specified search term.
    /// </summary>
    /// <param name="searchTerm">
    /// The search term to use for the new instance of <see cref="ExplorerTrayCriteria"/>.
    /// </param>
    /// <param name="criteria">
    /// When this method returns, contains the new instance of <see cref="ExplorerTrayCriteria"/>
    /// with the specified search term, if the operation is successful; otherwise, this parameter
    /// is <see langword="null"/>.
    /// </param>
    /// <returns>
    /// <see langword="true"/> if the operation is successful and a new criteria instance is created;
    /// otherwise, <see langword="false"/>.
    /// </returns>
    public bool TryWithSearch(string searchTerm, out ExplorerTrayCriteria criteria)
    {
      // Set to null first, so every failure path leaves criteria null as documented.
      criteria = null;

      // Any exception from the conversion or the base constructor is swallowed and reported as
      // false.
      try
      {
        if (IsRegex)
        {
          // A term that does not convert to a pattern gives false rather than throwing.
          if (searchTerm.TryToRegex(out var regex))
          {
            criteria = new ExplorerTrayCriteria(regex, IsCaseSensitive);
          }
          else return false;
        }
        else
        {
          criteria = new ExplorerTrayCriteria(searchTerm, IsCaseSensitive);
        }

        return true;
      }
      catch { }

      return false;
    }

    /// <summary>
    /// Attempts to create a copy of the current search criteria with the specified regex flag.
    /// </summary>
    /// <param name="isRegex">Indicates whether the search criteria should use regex.</param>
    /// <param name="criteria">
    /// When this method returns, contains the new instance of <see cref="ExplorerTrayCriteria"/>
    /// with the specified regex flag, if the operation is successful; otherwise, this parameter
    /// is <see langword="null"/>.
    /// </param>
    /// <returns>
    /// <see langword="true"/> if the operation is successful and a new criteria instance is created;
    /// otherwise, <see langword="false"/>.
    /// </returns>
    public bool TryWithRegex(bool isRegex, out ExplorerTrayCriteria criteria)
    {
      // Switching mode re-interprets the current SearchTerm. Switching to regex fails, leaving
      // criteria null, when the term is not a valid pattern.
      criteria = null;

      try
      {
        if (isRegex)
        {
          if (SearchTerm.TryToRegex(out var regex))
          {
            criteria = new ExplorerTrayCriteria(regex, IsCaseSensitive);
          }
          else return false;
        }
        else
        {
          // The current SearchTerm is passed on as plain text unchanged.
          criteria = new ExplorerTrayCriteria(SearchTerm, IsCaseSensitive);
        }

        return true;
      }
      catch { }

      return false;
    }

    /// <summary>
    /// Attempts to create a copy of the current search criteria with the specified case sensitivity.
    /// </summary>
    /// <param name="isCaseSensitive">
    /// Indicates whether the search criteria should be case-sensitive.
    /// </param>
    /// <param name="criteria">
    /// When this method returns, contains the new instance of <see cref="ExplorerTrayCriteria"/>
    /// with the specified case sensitivity, if the operation is successful; otherwise, this parameter
    /// is <see langword="null"/>.
    /// </param>
    /// <returns>
    /// <see langword="true"/> if the operation is successful and a new criteria instance is created;
    /// otherwise, <see langword="false"/>.
    /// </returns>
    public bool TryWithCaseSensitive(bool isCaseSensitive, out ExplorerTrayCriteria criteria)
    {
      // The case setting is passed to the constructor separately from the pattern. In regex mode
      // the term is converted again and may fail, just as in TryWithRegex.
      criteria = null;

      try
      {
        if (IsRegex)
        {
          if (SearchTerm.TryToRegex(out var regex))
          {
            criteria = new ExplorerTrayCriteria(regex, isCaseSensitive);
          }
          else return false;
        }
        else
        {
          criteria = new ExplorerTrayCriteria(SearchTerm, isCaseSensitive);
        }

        return true;
      }
      catch { }

      return false;
    }

    #endregion
  }
}
