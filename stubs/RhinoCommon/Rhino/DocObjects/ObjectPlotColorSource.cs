// Stand-in for the host SDK: Rhino.DocObjects.ObjectPlotColorSource, where an object's plot colour comes from.
namespace Rhino.DocObjects
{
  public enum ObjectPlotColorSource
  {
    PlotColorFromObject = 1
  }
}
