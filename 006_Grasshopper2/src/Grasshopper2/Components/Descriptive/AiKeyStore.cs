namespace Grasshopper2.Components.Descriptive;

/// <summary>
/// The key store is chosen from the host platform and is never null.
/// </summary>
public static class AiKeyStore
{
  /// <summary>
  /// Resolves the platform-appropriate store. Windows → DPAPI; anything else → the macOS
  /// Keychain.
  /// </summary>
  public static IAiKeyStore Create()
  {
    if (Rhino.Runtime.HostUtils.RunningOnWindows) return new WindowsDpapiKeyStore();
    return new MacKeychainKeyStore();
  }
}
