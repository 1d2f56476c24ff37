namespace ConstraintsUI.ConstraintsSDK
{
  /// <summary>
  /// Names shared by the native entry points of the constraints SDK.
  /// </summary>
  static class Constants
  {
    /// <summary>
    /// The native constraints SDK library every UnsafeNativeMethods entry point is imported from.
    /// </summary>
    public const string ConstraintsSDKLibraryName = "ConstraintsSDK";
  }
}
