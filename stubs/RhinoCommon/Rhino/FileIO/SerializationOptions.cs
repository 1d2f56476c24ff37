// Stand-in for the host SDK: Rhino.FileIO.SerializationOptions, how objects are written (file version, what to include).
namespace Rhino.FileIO
{
  public class SerializationOptions
  {
    public SerializationOptions() { }

    public static int MaxRhinoVersion => RhinoApp.Version.Major;

    public int RhinoVersion { get; set; } = RhinoApp.Version.Major;
    public bool WriteUserData { get; set; } = true;
    public bool WriteAnalysisMeshes { get; set; } = true;
    public bool WriteRenderMeshes { get; set; } = true;
  }
}
