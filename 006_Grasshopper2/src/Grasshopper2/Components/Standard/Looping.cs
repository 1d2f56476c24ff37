/*
 * Enums for loop control (continue or break, and break after or before), plus string keys and type
 * values used to tag GPX data.
 */
namespace Grasshopper2.Components.Standard;

internal enum LoopingAction
{
  Continue,
  Break
}

/// <summary>
/// Values start at 1, so default(LoopContinuation), which is 0, matches no named member.
/// </summary>
public enum LoopContinuation
{
  Continue = 1,
  BreakAfter = 2,
  BreakBefore = 3
}

internal enum LoopRepeats
{
  Lower,
  Exact,
  Upper
}

internal static class GpxTags
{
  public const string Type = "Gpx.Type";
  public const string Container = "Gpx.Container";

  public const string TypeWaypoint = "Waypoint";
  public const string TypeRoute = "Route";
  public const string TypeTrack = "Track";
}
