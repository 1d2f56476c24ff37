// Stand-in for the older node editor's SDK: a script editor's text as blocks of read-only and
// editable lines, top to bottom.
using System.Collections.Generic;

namespace Grasshopper.GUI.Script
{
  public class GH_CodeBlocks : List<GH_CodeBlock>
  {
    /// <summary>Joins neighbouring blocks that are both read-only or both editable.</summary>
    public void MergeConsecutiveBlocks()
    {
      for (int i = Count - 1; i > 0; i--)
      {
        if (this[i].ReadOnly != this[i - 1].ReadOnly)
          continue;
        this[i - 1].AddLines(this[i].Lines);
        RemoveAt(i);
      }
    }
  }
}
