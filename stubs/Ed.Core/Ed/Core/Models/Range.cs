// Stand-in for the Ed (Monaco) editor control's text range (Ed.Core.Models): 1-based lines and columns.
namespace Ed.Core.Models
{
  public class Range
  {
    public int StartLineNumber { get; set; }
    public int StartColumn { get; set; }
    public int EndLineNumber { get; set; }
    public int EndColumn { get; set; }
  }
}
