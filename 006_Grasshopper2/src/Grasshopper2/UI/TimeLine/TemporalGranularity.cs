namespace Grasshopper2.UI.TimeLine;

///<summary>Units of time.</summary>
public enum TemporalGranularity {
  /// <summary>
  /// Ordered from fine to coarse units.
  /// </summary>
  Second,
  Minute,
  Hour,
  Day,
  Month,
  Year,
}
