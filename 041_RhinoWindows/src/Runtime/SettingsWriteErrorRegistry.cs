namespace RhinoWindows.Runtime
{
  using Microsoft.Win32;
  using Rhino;
  using System;
  using System.IO;
  using System.Linq;

  /// <summary>
  /// Stores settings write error data in registry with path (parent folder name>parent folder name>file name without ext)
  /// </summary>
  static class SettingsWriteErrorRegistry
  {
    /// <summary>
    /// Create registry key for export file. Key will be created in existing registry key.
    /// </summary>
    /// <param name="fileName">Full path of export file including file name and extension</param>
    /// <returns>Created registry key or null if path of file name is invalid</returns>
    public static RegistryKey GetRegistryKey(string fileName, bool write)
    {
      // Blank or null names get no key, so callers can pass any path and treat null as "nothing to
      // record".
      if (string.IsNullOrWhiteSpace(fileName))
        return null;
      
      // The key path is the grandparent folder name, the parent folder name and the file name
      // without extension, so files with the same name in different folders keep separate
      // counters.
      var exportPath = Path.GetDirectoryName(fileName);
      var version = VersionString;
      var keys = new string[]
      {
        Path.GetFileName(Path.GetDirectoryName(exportPath)),
        Path.GetFileName(exportPath),
        Path.GetFileNameWithoutExtension(fileName),
      };
      // Segments that begin with the major version string are dropped, so a folder named after the
      // version does not add a level under the root key that already holds that version.
      return keys
        .Where(k => !k.StartsWith(version, StringComparison.Ordinal))
        .Aggregate(GetRootRegistryKey(write), (current, k) => GetRegistryKey(current, k, write));
    }

    /// <summary>
    /// Root is HKCU\Software\...\{major}.0\WriteSettingsErrors, so counters are per user and per
    /// major version.
    /// </summary>
    public static RegistryKey GetRootRegistryKey(bool writable) => GetRegistryKey(Registry.CurrentUser, RootKeyString, writable);

    /// <summary>
    /// Writable requests open the key for read/write and create it when missing; read-only requests
    /// never create it and return null when it is absent. A null parent gives null either way, so
    /// one missing level ends the whole chain.
    /// </summary>
    public static RegistryKey GetRegistryKey(RegistryKey parent, string keyName, bool writeable)
    {
      if (writeable)
      {
        var key = parent?.OpenSubKey(keyName, RegistryKeyPermissionCheck.ReadWriteSubTree);
        if (key == null)
        {
          if (parent == null)
            return null;

          key = parent.CreateSubKey(keyName, RegistryKeyPermissionCheck.ReadWriteSubTree);
        }
        return key;
      }

      return parent?.OpenSubKey(keyName, RegistryKeyPermissionCheck.ReadSubTree);
    }

    public static void CountersFromRegistryKey(RegistryKey key, out int successCount, out int failureCount)
    {
      // A missing key, a missing value or a value that is not a DWORD all read as zero.
      successCount = (key?.GetValue(SuccessKey, 0) as int?).GetValueOrDefault();
      failureCount = (key?.GetValue(FailureKey, 0) as int?).GetValueOrDefault();
    }

    /// <summary>
    /// Returns true only when a key was given and the write did not throw; any registry failure is
    /// swallowed and reported as false.
    /// </summary>
    public static bool SetCounter(RegistryKey key, bool success, int value)
    {
      try
      {
        key?.SetValue(success ? SuccessKey : FailureKey, value, RegistryValueKind.DWord);
        return key != null;
      }
      catch
      {
        return false;
      }
    }

    /// <summary>
    /// Don't show again setting
    /// </summary>
    public static bool DontShowAgain
    {
      // Any stored DWORD above zero counts as set; a missing root key or value reads as false.
      get => (GetRootRegistryKey(false)?.GetValue(DontShowAgainKey, 0) as int?).GetValueOrDefault() > 0;
      // Silently does nothing when the root key cannot be opened or created.
      set => GetRootRegistryKey(true)?.SetValue(DontShowAgainKey, value ? 1 : 0, RegistryValueKind.DWord);
    }

    /// <summary>
    /// Only the major version is used, so all minor releases of one major version share the same
    /// counters.
    /// </summary>
    private static string VersionString => $"{RhinoApp.Version.Major}.0";
    public static string RootKeyString => $@"Software\TelteRa\Rhinoceros\{VersionString}\WriteSettingsErrors";
    private static string DontShowAgainKey => nameof(DontShowAgain);
    private static string SuccessKey => "Success";
    private static string FailureKey => "Failure";
  }
}
