// Stand-in for the older node editor's SDK: the reading side of an archive chunk.
using System.Drawing;
using GH_IO.Types;

namespace GH_IO.Serialization
{
  public interface GH_IReader
  {
    bool ItemExists(string name);
    bool GetBoolean(string name);
    int GetInt32(string name);
    double GetDouble(string name);
    string GetString(string name);
    GH_Interval1D GetInterval1D(string name);
    Color GetDrawingColor(string name);
    bool TryGetInt32(string name, ref int value);
    GH_IReader FindChunk(string name);
    void AddMessage(string message, GH_Message_Type type);
  }
}
