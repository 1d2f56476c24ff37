// Stand-in for the host SDK: Rhino.DocObjects.HatchPattern, a named hatch fill pattern.
namespace Rhino.DocObjects
{
  public class HatchPattern
  {
    /// <summary>The host's standard patterns, as new patterns not in a document.</summary>
    public static class Defaults
    {
      public static HatchPattern Solid => new HatchPattern { Name = "Solid" };
    }

    public HatchPattern() { }

    public int Index { get; internal set; } = -1;
    public bool HasIndex => Index >= 0;
    public string Name { get; set; } = string.Empty;
    public bool IsDeleted { get; internal set; }
  }
}
