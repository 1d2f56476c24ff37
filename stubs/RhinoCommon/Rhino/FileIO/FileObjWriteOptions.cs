// Stand-in for the host SDK: Rhino.FileIO.FileObjWriteOptions, the options of the OBJ writer FileObj.Write.
using Rhino.Geometry;

namespace Rhino.FileIO
{
  public class FileObjWriteOptions
  {
    public enum GeometryType { Nurbs = 0, Mesh = 1 }
    public enum CurveType { Nurbs = 1 }
    public enum AsciiEol { Crlf = 0, Lf = 1, Cr = 2 }
    public enum ObjObjectNames { NoObjects = 0, ObjectAsGroup = 1, ObjectAsObject = 2 }
    public enum ObjGroupNames { NoGroups = 0, LayerAsGroup = 1, GroupAsGroup = 2 }
    public enum PolylineExportType { ExportDegenerateFormat = 0 }
    /// <summary>
    /// Only Normal is defined here, while the host's enum also offers welded and unwelded meshes.
    /// </summary>
    public enum VertexWelding { Normal = 0 }
    public enum SubDMeshing { Surface = 0, ControlNet = 1 }
    public enum NGons { NgonNone = 0, NgonPreserveMeshFaceCount = 1 }

    public FileObjWriteOptions(FileWriteOptions writeOptions)
    {
      WriteOptions = writeOptions;
    }

    public FileWriteOptions WriteOptions { get; }

    public GeometryType ObjectType { get; set; }
    public CurveType TrimCurveType { get; set; }
    public AsciiEol EolType { get; set; }
    public bool MapZtoY { get; set; }
    public VertexWelding MeshType { get; set; }
    public PolylineExportType PolylineType { get; set; }
    public SubDMeshing SubDMeshType { get; set; }
    public int SubDSurfaceMeshingDensity { get; set; }
    public bool ExportMaterialDefinitions { get; set; }
    public bool UseDisplayColorForMaterial { get; set; }
    public bool ExportTcs { get; set; }
    public bool ExportOpenMeshes { get; set; }
    public bool UseRenderMeshes { get; set; }
    public bool ExportNormals { get; set; }
    public bool ExportVcs { get; set; }
    public int VcsFormat { get; set; }
    public ObjObjectNames ExportObjectNames { get; set; }
    public ObjGroupNames ExportGroupNameLayerNames { get; set; }
    public bool MergeNestedGroupingNames { get; set; }
    public bool SortObjGroups { get; set; }
    public int SignificantDigits { get; set; }
    public bool WrapLongLines { get; set; }
    public MeshingParameters MeshParameters { get; set; }
    public bool UseSimpleDialog { get; set; }
    public NGons NgonMode { get; set; }
    public int MinNgonFaceCount { get; set; }
    public bool IncludeUnweldedEdgesInNgons { get; set; }
    public bool CullUnnecessaryVertexesInNgons { get; set; }
    public bool UnderbarMaterialNames { get; set; }
    public bool ExportAsTriangles { get; set; }
    public string ActualFilePathOnMac { get; set; }
  }
}
