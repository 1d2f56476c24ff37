// Stand-in for the host SDK: Rhino.FileIO.File3dm, a model file held in memory: objects, layers, groups,
// linetypes, hatch patterns, named views and planes, user text and notes. The .3dm file format reader is
// not part of the stand-in: reading a file answers null, as for a file that is not a readable model; nor is
// the writer: ToByteArray answers null.
using System;
using System.Collections.Generic;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;

namespace Rhino.FileIO
{
  public class File3dm : IDisposable
  {
    [Flags]
    public enum TableTypeFilter
    {
      ObjectTable = 0x40,
      ViewList = 0x200
    }

    [Flags]
    public enum ObjectTypeFilter
    {
      Brep = 0x10
    }

    public File3dm() { }

    public static File3dm Read(string path) => null;
    public static File3dm Read(string path, TableTypeFilter tableTypeFilterFilter, ObjectTypeFilter objectTypeFilter) => null;
    public static File3dm ReadSettings(string path) => null;
    public static string ReadNotes(string path) => null;
    public static System.Drawing.Bitmap ReadPreviewImage(string path) => null;

    public int ArchiveVersion => RhinoApp.Version.Major * 10;
    public File3dmObjectTable Objects { get; } = new File3dmObjectTable();
    public File3dmLayerTable AllLayers { get; } = new File3dmLayerTable();
    public File3dmGroupTable AllGroups { get; } = new File3dmGroupTable();
    public LinetypeTable AllLinetypes { get; } = new LinetypeTable();
    public HatchPatternTable AllHatchPatterns { get; } = new HatchPatternTable();
    public List<ViewInfo> AllNamedViews { get; } = new List<ViewInfo>();
    public List<ConstructionPlane> AllNamedConstructionPlanes { get; } = new List<ConstructionPlane>();
    public File3dmStringTable Strings { get; } = new File3dmStringTable();
    public File3dmNotes Notes { get; set; } = new File3dmNotes();
    public File3dmSettings Settings { get; } = new File3dmSettings();

    /// <summary>A model built in memory has no preview image.</summary>
    public System.Drawing.Bitmap GetPreviewImage() => null;

    public byte[] ToByteArray() => null;

    public void Dispose() { }
  }
}
