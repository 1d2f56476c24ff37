// Stand-in for the older node editor's SDK: a block of lines of a script editor's text, read-only or
// editable.
using System.Collections.Generic;

namespace Grasshopper.GUI.Script
{
  public class GH_CodeBlock
  {
    public GH_CodeBlock(IEnumerable<string> lines, bool readOnly)
    {
      Lines = new List<string>(lines ?? new string[0]);
      ReadOnly = readOnly;
    }

    public List<string> Lines { get; }
    public bool ReadOnly { get; }

    public void AddLines(IEnumerable<string> lines) => Lines.AddRange(lines);
  }
}
