// Stand-in for the Ed (Monaco) editor control's older completion item (Ed.Common), answered by the
// older completion providers (CompletionsLegacyProvider).
namespace Ed.Common
{
  public class CompletionItem
  {
    public string Label { get; set; }
    public string Kind { get; set; }
    public string Detail { get; set; }
    public string SortText { get; set; }
    public string InsertText { get; set; }
    public bool Preselect { get; set; }
  }
}
