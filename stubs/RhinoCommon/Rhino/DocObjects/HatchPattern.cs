// Stand-in for the host SDK: Rhino.DocObjects.HatchPattern, a named hatch fill pattern.
namespace Rhino.DocObjects
{
  public class HatchPattern
  {
    public HatchPattern() { }

    public int Index { get; internal set; } = -1;
    public string Name { get; set; } = string.Empty;
    public bool IsDeleted { get; internal set; }
  }
}
