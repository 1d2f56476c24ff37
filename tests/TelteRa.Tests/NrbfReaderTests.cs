using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using TelteRa.Serialization.Nrbf;

namespace TelteRa.Tests
{
  public class NrbfReaderTests
  {
    public class Sample
    {
      public int X;
      public string Label;
      public int[] Values;
    }

    /// <summary>Builds a Sample from the members the reader hands over.</summary>
    class SampleFormatter : BinaryFormatter
    {
      public override object TryConstruct(Type type, in IReadOnlyDictionary<string, object> members) =>
        type == typeof(Sample) ? new Sample { X = (int)members["X"], Label = (string)members["Label"], Values = (int[])members["Values"] } : null;
    }

    // Records written by hand after the format's documentation: header, library, a class with an
    // Int32, a string and an Int32 array (the last two by reference to later records), end.
    [Fact]
    public void ReadsHandWrittenRecords()
    {
      var stream = new MemoryStream();
      using (var w = new BinaryWriter(stream, Encoding.UTF8, leaveOpen: true))
      {
        w.Write((byte)0); w.Write(1); w.Write(-1); w.Write(1); w.Write(0);          // SerializedStreamHeader: root 1
        w.Write((byte)12); w.Write(2); w.Write(typeof(Sample).Assembly.FullName);    // BinaryLibrary 2
        w.Write((byte)5); w.Write(1); w.Write(typeof(Sample).FullName); w.Write(3);  // ClassWithMembersAndTypes 1
        w.Write("X"); w.Write("Label"); w.Write("Values");
        w.Write((byte)0); w.Write((byte)1); w.Write((byte)7);                         // Primitive, String, PrimitiveArray
        w.Write((byte)8); w.Write((byte)8);                                           // Int32, Int32[]
        w.Write(2);                                                                   // library id
        w.Write(42); w.Write((byte)9); w.Write(3); w.Write((byte)9); w.Write(4);      // 42, ref 3, ref 4
        w.Write((byte)6); w.Write(3); w.Write("hello");                               // BinaryObjectString 3
        w.Write((byte)15); w.Write(4); w.Write(2); w.Write((byte)8); w.Write(7); w.Write(9); // ArraySinglePrimitive 4
        w.Write((byte)11);                                                            // MessageEnd
      }
      stream.Position = 0;

      var sample = Assert.IsType<Sample>(new SampleFormatter().Deserialize(stream));

      Assert.Equal(42, sample.X);
      Assert.Equal("hello", sample.Label);
      Assert.Equal(new[] { 7, 9 }, sample.Values);
    }
  }
}
