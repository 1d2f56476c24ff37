#region Using Directives

using Rhino.Runtime.Code.Text;

#endregion

// ReSharper disable once CheckNamespace
namespace Rhino.Runtime.Code.Editor.Models
{
  /// <summary>
  /// A <see cref="TextSearchMatch"/> wrapper for <see cref="SearchCriteria"/> matches.
  /// </summary>
  public class SearchMatch : TextSearchMatch
  {
    public string Before { get; }
    public string After { get; }

    /// <summary>
    /// Before and After carry the text around the match for display.
    /// </summary>
    public SearchMatch(TextSearchMatch match, string before, string after)
      : base(match)
    {
      Before = before;
      After = after;
    }
  }
}
