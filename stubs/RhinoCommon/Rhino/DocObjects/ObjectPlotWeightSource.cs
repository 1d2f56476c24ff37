// Stand-in for the host SDK: Rhino.DocObjects.ObjectPlotWeightSource, where an object's plot weight comes from.
namespace Rhino.DocObjects
{
  public enum ObjectPlotWeightSource
  {
    PlotWeightFromObject = 1
  }
}
