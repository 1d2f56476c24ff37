namespace Grasshopper2.Framework
{
  /// <summary>
  /// The rule that decided which of several plugins sharing an id was kept.
  /// </summary>
  public enum ConflictPreference
  {
    AlreadyLoaded,
    RuntimeMatch,
    RhinoRegistered,
    NewerVersion,
    Arbitrary
  }
}
