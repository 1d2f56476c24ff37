using System;
using System.IO;

namespace GrasshopperIO.DataBase
{
  /// <summary>
  /// The shared storage object stores data that may be used across the file structure.
  /// At the moment it shares W90 item data with all items.
  /// Other existing shared data includes file paths and data types.
  /// Perhaps this class will grow to merge these together in the future.
  /// </summary>
  internal sealed class SharedStorage : IBinary
  {
    internal SharedStorage() { }

    void IBinary.Write(BinaryWriter writer, WriteContext context)
    {
      throw new NotSupportedException("Shared storage cannot be written.");
    }

    void IBinary.Read(BinaryReader reader, ReadContext context)
    {
      // Both counts are read up front, so every item record comes before any node record in the
      // stream.
      int count_i = reader.ReadInt32(); // Items.
      int count_n = reader.ReadInt32(); // Nodes.

      // A zero or negative count skips its section entirely, leaving the stream positioned at the
      // next record.
      if (count_i > 0)
        for (int i = 0; i < count_i; i++)
        {
          // Each record starts with a 16-byte prefix that is read and discarded; skipping it keeps
          // the reader aligned for the record body.
          reader.ReadBytes(16);
          // The item is parsed only to advance past it; its result is dropped.
          Item.Read(reader, out _);
        }

      if (count_n > 0)
        for (int i = 0; i < count_n; i++)
        {
          reader.ReadBytes(16);
          IO.ReadNodeFromStream(reader, context);
        }
    }
  }
}
