// Stand-in for the host SDK: Rhino.FileIO.BinaryArchiveWriter, writes plug-in data into a document
// archive. Here the archive is a stream; chunks carry their type code, version and length.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Rhino.Geometry;

namespace Rhino.FileIO
{
  public class BinaryArchiveWriter
  {
    readonly BinaryWriter m_writer;
    readonly Stack<long> m_chunks = new Stack<long>();

    /// <summary>Hook for the host example: an archive written into the given stream.</summary>
    public BinaryArchiveWriter(Stream stream)
    {
      m_writer = new BinaryWriter(stream, Encoding.UTF8, true);
    }

    public bool WriteErrorOccured { get; set; }

    public bool BeginWrite3dmChunk(uint typecode, int majorVersion, int minorVersion) =>
      BeginWrite3dmChunk(typecode, ((long)majorVersion << 32) | (uint)minorVersion);

    public bool BeginWrite3dmChunk(uint typecode, long value)
    {
      return Try(() =>
      {
        m_writer.Write(typecode);
        m_writer.Write(value);
        m_chunks.Push(m_writer.BaseStream.Position);
        m_writer.Write(0L);
      });
    }

    public bool EndWrite3dmChunk()
    {
      if (m_chunks.Count == 0)
        return false;
      return Try(() =>
      {
        long length_at = m_chunks.Pop();
        long end = m_writer.BaseStream.Position;
        m_writer.BaseStream.Position = length_at;
        m_writer.Write(end - length_at - sizeof(long));
        m_writer.BaseStream.Position = end;
      });
    }

    public void WriteBool(bool value) => Try(() => m_writer.Write(value));
    public void WriteInt(int value) => Try(() => m_writer.Write(value));
    public void WriteUInt(uint value) => Try(() => m_writer.Write(value));
    public void WriteDouble(double value) => Try(() => m_writer.Write(value));
    public void WriteString(string value) => Try(() => m_writer.Write(value ?? string.Empty));
    public void WriteGuid(Guid value) => Try(() => m_writer.Write(value.ToByteArray()));

    public void WritePoint3d(Point3d value) => Try(() =>
    {
      m_writer.Write(value.X);
      m_writer.Write(value.Y);
      m_writer.Write(value.Z);
    });

    public void WriteTransform(Transform value) => Try(() =>
    {
      for (int r = 0; r < 4; r++)
        for (int c = 0; c < 4; c++)
          m_writer.Write(value[r, c]);
    });

    /// <summary>
    /// A failed write sets WriteErrorOccured and returns false, so the Write methods fail silently,
    /// unlike RhinoCommon, whose Write methods throw a BinaryArchiveException when writing fails.
    /// </summary>
    bool Try(Action write)
    {
      try
      {
        write();
        return true;
      }
      catch (IOException)
      {
        WriteErrorOccured = true;
        return false;
      }
    }
  }
}
