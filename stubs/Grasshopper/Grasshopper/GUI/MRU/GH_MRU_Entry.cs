// Stand-in for the older node editor's SDK: a recently used file (its path and when it was written).
using System;

namespace Grasshopper.GUI.MRU
{
  public class GH_MRU_Entry
  {
    public GH_MRU_Entry(string path, DateTime time)
    {
      Path = path;
      Time = time;
    }

    public string Path { get; }
    public DateTime Time { get; }
  }
}
