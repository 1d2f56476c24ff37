// Stand-in for the host SDK: Rhino.Geometry.SubDToBrepOptions, how a SubD becomes a brep (kept as plain
// values; the conversion is a plain stand-in in SubD).
namespace Rhino.Geometry
{
  public class SubDToBrepOptions
  {
    public enum ExtraordinaryVertexProcessOption { None = 0, LocalG1 = 1, LocalG2 = 2, LocalG1x = 3, LocalG1xx = 4 }

    public SubDToBrepOptions() { }
    public SubDToBrepOptions(bool packFaces, ExtraordinaryVertexProcessOption extraordinaryVertexProcess)
    {
      PackFaces = packFaces;
      ExtraordinaryVertexProcess = extraordinaryVertexProcess;
    }

    public static SubDToBrepOptions DefaultPacked => new SubDToBrepOptions(true, ExtraordinaryVertexProcessOption.LocalG1x);
    public static SubDToBrepOptions DefaultUnpacked => new SubDToBrepOptions(false, ExtraordinaryVertexProcessOption.LocalG1x);
    public bool PackFaces { get; set; }
    public ExtraordinaryVertexProcessOption ExtraordinaryVertexProcess { get; set; }
  }
}
