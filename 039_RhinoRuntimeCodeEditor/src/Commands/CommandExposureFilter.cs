namespace Rhino.Runtime.Code.Editor.Commands;

/// <summary>
/// Which command exposures are shown: a set of flags, one per <see cref="CommandExposure"/> that can be listed.
/// </summary>
[System.Flags]
public enum CommandExposureFilter
{
  Public = 1,
  Developer = 2,
  Tester = 4,
}
