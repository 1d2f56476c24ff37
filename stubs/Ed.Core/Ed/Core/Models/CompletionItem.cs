// Stand-in for the Ed (Monaco) editor control's completion item (Ed.Core.Models).
namespace Ed.Core.Models
{
  public class CompletionItem
  {
    public string Label { get; set; }
    public string Kind { get; set; }
    public string Detail { get; set; }
    public string Documentation { get; set; }
    public string SortText { get; set; }
    public string FilterText { get; set; }
    public string InsertText { get; set; }
    /// <summary>The text the completion replaces; null for the word at the caret.</summary>
    public Range Range { get; set; }
  }
}
