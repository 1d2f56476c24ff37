// Stand-in for the older node editor's SDK: the writing side of an archive chunk.
using System;
using System.Drawing;
using GH_IO.Types;

namespace GH_IO.Serialization
{
  /// <summary>
  /// Fewer setters than the SDK's GH_IWriter, which also has SetInt64 and SetByteArray.
  /// </summary>
  public interface GH_IWriter
  {
    void SetBoolean(string item_name, bool item_value);
    void SetInt32(string item_name, int item_value);
    void SetDouble(string item_name, double item_value);
    void SetString(string item_name, string item_value);
    void SetGuid(string item_name, Guid item_value);
    void SetInterval1D(string item_name, GH_Interval1D item_value);
    void SetDrawingColor(string item_name, Color item_value);
    void SetDrawingRectangle(string item_name, Rectangle item_value);
    GH_IWriter CreateChunk(string name);
    GH_IWriter CreateChunk(string name, int index);
  }
}
