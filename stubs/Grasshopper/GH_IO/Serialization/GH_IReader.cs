// Stand-in for the older node editor's SDK: the reading side of an archive chunk.
using System;
using System.Collections.Generic;
using System.Drawing;
using GH_IO.Types;

namespace GH_IO.Serialization
{
  /// <summary>
  /// Unlike the editor's reader, this declares no reads by name and index, such as GetString(name,
  /// index).
  /// </summary>
  public interface GH_IReader
  {
    bool ItemExists(string name);
    bool GetBoolean(string name);
    int GetInt32(string name);
    long GetInt64(string name);
    double GetDouble(string name);
    string GetString(string name);
    Guid GetGuid(string name);
    GH_Interval1D GetInterval1D(string name);
    Color GetDrawingColor(string name);
    Rectangle GetDrawingRectangle(string name);
    Bitmap GetDrawingBitmap(string name);
    bool TryGetInt32(string name, ref int value);
    bool TryGetBoolean(string name, ref bool value);
    bool TryGetString(string name, ref string value);
    bool TryGetGuid(string name, ref Guid value);
    GH_IReader FindChunk(string name);
    GH_IReader FindChunk(string name, int index);
    IEnumerable<GH_IReader> Chunks { get; }
    void AddMessage(string message, GH_Message_Type type);
  }
}
