// Stand-in for the host SDK: Rhino.FileIO.FileObjReadOptions, the options of the OBJ reader FileObj.Read.
namespace Rhino.FileIO
{
  public class FileObjReadOptions
  {
    /// <summary>What OBJ groups become (in the order of the importer's option list).</summary>
    public enum UseObjGsAs { Nothing = 0, Layers = 1, Groups = 2, ObjectNames = 3 }

    /// <summary>What OBJ objects become (in the order of the importer's option list).</summary>
    public enum UseObjOsAs { Nothing = 0, Layers = 1, Groups = 2, ObjectNames = 3 }

    public FileObjReadOptions(FileReadOptions readOptions) { }

    public UseObjGsAs UseObjGroupsAs { get; set; }
    public UseObjOsAs UseObjObjectsAs { get; set; }
    public bool MapYtoZ { get; set; }
    public bool MorphTargetOnly { get; set; }
    public bool ReverseGroupOrder { get; set; }
    public bool IgnoreTextures { get; set; }
    public bool DisplayColorFromObjMaterial { get; set; }
    public bool Split32BitTextures { get; set; }
  }
}
