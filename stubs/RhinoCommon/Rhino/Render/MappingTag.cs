// Stand-in for the host SDK: Rhino.Render.MappingTag, identifies the mapping that made a mesh's colours or texture coordinates.
namespace Rhino.Render
{
  public class MappingTag
  {
    public uint MappingCRC { get; set; }
  }
}
