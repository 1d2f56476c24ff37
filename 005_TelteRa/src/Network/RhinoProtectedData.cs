using System.Security.Cryptography;

namespace TelteRa.Network
{
  /// <summary>
  /// Protects stored logins and tokens for the current user with the system data protection
  /// (DPAPI), with extra entropy. It exists on Windows only; elsewhere both calls throw
  /// PlatformNotSupportedException.
  /// </summary>
  public static class RhinoProtectedData
  {
    public static byte[] Protect(this byte[] userData, byte[] optionalEntropy, DataProtectionScope scope)
    {
      return ProtectedData.Protect(userData, optionalEntropy, scope);
    }

    public static byte[] Unprotect(this byte[] encryptedData, byte[] optionalEntropy, DataProtectionScope scope)
    {
      return ProtectedData.Unprotect(encryptedData, optionalEntropy, scope);
    }
  }
}
