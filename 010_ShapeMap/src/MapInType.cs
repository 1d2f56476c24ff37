/*
 * Small carrier types: MapData and SolveData each wrap an Id string and print a fixed label, and
 * MapSolveResults bundles untyped geometry and normal values with three status flags.
 */
namespace ShapeMap
{
  public class MapData
  {
    public MapData(string id)
    {
      Id = id;
    }

    public string Id { get; set; }

    public override string ToString()
    {
      return "MapData";
    }
  }

  public class SolveData
  {
    public SolveData(string id)
    {
      Id = id;
    }

    public string Id { get; set; }

    public override string ToString()
    {
      return "SolveData";
    }
  }

  public class MapSolveResults
  {
    public object Geometry { get; set; }
    public object Normal { get; set; }
    public bool IsInvalidData { get; set; }
    public bool IsInvalidGeo { get; set; }
    public bool IsError { get; set; }
  }
}
