// Stand-in for the host SDK: Rhino.FileIO.File3dmSettings, the settings of a model file (tolerance, units,
// how distances show), with the host's defaults for a new model.
using Rhino.UI;

namespace Rhino.FileIO
{
  public class File3dmSettings
  {
    public double ModelAbsoluteTolerance { get; set; } = 0.001;
    public UnitSystem ModelUnitSystem { get; set; } = UnitSystem.Millimeters;
    public DistanceDisplayMode ModelDistanceDisplayMode { get; set; } = DistanceDisplayMode.Decimal;
  }
}
