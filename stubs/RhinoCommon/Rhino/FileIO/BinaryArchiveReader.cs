// Stand-in for the host SDK: Rhino.FileIO.BinaryArchiveReader, reads plug-in data back from a
// document archive written by BinaryArchiveWriter.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Rhino.Geometry;

namespace Rhino.FileIO
{
  public class BinaryArchiveReader
  {
    readonly BinaryReader m_reader;
    readonly Stack<long> m_chunk_ends = new Stack<long>();

    /// <summary>Hook for the host example: an archive read from the given stream.</summary>
    public BinaryArchiveReader(Stream stream)
    {
      m_reader = new BinaryReader(stream, Encoding.UTF8, true);
    }

    public bool ReadErrorOccured { get; set; }

    public bool BeginRead3dmChunk(uint typecode, out int majorVersion, out int minorVersion)
    {
      majorVersion = minorVersion = 0;
      long start = m_reader.BaseStream.Position;
      if (!BeginRead3dmChunk(out uint found, out long value))
        return false;
      if (found != typecode)
      {
        m_chunk_ends.Pop();
        m_reader.BaseStream.Position = start;
        return false;
      }
      majorVersion = (int)(value >> 32);
      minorVersion = (int)(value & 0xffffffff);
      return true;
    }

    public bool BeginRead3dmChunk(out uint typecode, out long value)
    {
      typecode = 0;
      value = 0;
      long start = m_reader.BaseStream.Position;
      try
      {
        typecode = m_reader.ReadUInt32();
        value = m_reader.ReadInt64();
        long length = m_reader.ReadInt64();
        m_chunk_ends.Push(m_reader.BaseStream.Position + length);
        return true;
      }
      catch (EndOfStreamException)
      {
        m_reader.BaseStream.Position = start;
        ReadErrorOccured = true;
        return false;
      }
    }

    public bool EndRead3dmChunk(bool suppressPartiallyReadChunkWarning)
    {
      if (m_chunk_ends.Count == 0)
        return false;
      long end = m_chunk_ends.Pop();
      bool fully_read = m_reader.BaseStream.Position == end;
      m_reader.BaseStream.Position = end;
      return fully_read || suppressPartiallyReadChunkWarning;
    }

    public bool ReadBool() => Read(m_reader.ReadBoolean);
    public int ReadInt() => Read(m_reader.ReadInt32);
    public uint ReadUInt() => Read(m_reader.ReadUInt32);
    public double ReadDouble() => Read(m_reader.ReadDouble);
    public string ReadString() => Read(m_reader.ReadString);
    public Guid ReadGuid() => Read(() => new Guid(m_reader.ReadBytes(16)));

    public Point3d ReadPoint3d() => Read(() => new Point3d(m_reader.ReadDouble(), m_reader.ReadDouble(), m_reader.ReadDouble()));

    public Transform ReadTransform() => Read(() =>
    {
      var xform = new Transform();
      for (int r = 0; r < 4; r++)
        for (int c = 0; c < 4; c++)
          xform[r, c] = m_reader.ReadDouble();
      return xform;
    });

    /// <summary>
    /// A failed read sets ReadErrorOccured and answers the type's default value, unlike
    /// RhinoCommon, whose Read methods throw a BinaryArchiveException when reading fails.
    /// </summary>
    T Read<T>(Func<T> read)
    {
      try
      {
        return read();
      }
      catch (Exception e) when (e is EndOfStreamException || e is ArgumentException)
      {
        ReadErrorOccured = true;
        return default;
      }
    }
  }
}
