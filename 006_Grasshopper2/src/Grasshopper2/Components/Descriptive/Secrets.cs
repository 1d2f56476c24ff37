/*
 * Two IAiKeyStore implementations keep one API key per provider. The macOS store runs the security
 * command-line tool against a generic-password Keychain item named for each provider. The Windows
 * store encrypts the key with DPAPI for the current user and writes it to a per-provider file
 * under the roaming application-data folder. In both stores TryGetKey returns null on any failure,
 * SetKey rejects empty keys and lets storage errors escape, and DeleteKey swallows errors.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Grasshopper2.Components.Descriptive
{
  /// <summary>
  /// Stores provider API keys in the macOS Keychain, driven through
  /// /usr/bin/security.
  /// </summary>
  public sealed class MacKeychainKeyStore : IAiKeyStore
  {
    /// <summary>
    /// Absolute path to the system Keychain command-line tool; the tool is started directly,
    /// without a shell.
    /// </summary>
    const string SecurityTool = "/usr/bin/security";

    /// <summary>
    /// Each provider maps to a fixed Keychain service name; an unlisted provider throws, which
    /// TryGetKey and DeleteKey catch and SetKey does not.
    /// </summary>
    static string ServiceNameFor(AiProvider provider) => provider switch
    {
      AiProvider.Anthropic => "TelteRa-Grasshopper2-Anthropic",
      AiProvider.Google => "TelteRa-Grasshopper2-Google",
      AiProvider.OpenAi => "TelteRa-Grasshopper2-OpenAi",
      AiProvider.DeepSeek => "TelteRa-Grasshopper2-DeepSeek",
      _ => throw new ArgumentOutOfRangeException(nameof(provider))
    };

    public string TryGetKey(AiProvider provider)
    {
      try
      {
        // -w makes the tool print only the password, so stdout is the key itself plus a trailing
        // newline.
        var startInfo = new ProcessStartInfo(
          SecurityTool,
          $"find-generic-password -s {Quote(ServiceNameFor(provider))} -w")
        {
          RedirectStandardOutput = true,
          RedirectStandardError = true,
          UseShellExecute = false,
          CreateNoWindow = true,
        };
        using var p = Process.Start(startInfo);
        string stdout = p.StandardOutput.ReadToEnd();
        // Stderr is redirected and drained so the tool's messages go nowhere; its content is not
        // used.
        p.StandardError.ReadToEnd();
        p.WaitForExit();
        if (p.ExitCode != 0)
        {
          // Any non-zero exit is treated as no key, not as an error.
          return null;  // not found in this Keychain
        }
        // Only the trailing line break written by the tool is removed; other whitespace is kept.
        return stdout.TrimEnd('\r', '\n');
      }
      catch
      {
        return null;
      }
    }

    public void SetKey(AiProvider provider, string apiKey)
    {
      if (string.IsNullOrEmpty(apiKey))
      {
        throw new ArgumentException("API key must not be empty.", nameof(apiKey));
      }
      // -U upserts; the key appears in the process command line briefly,
      // visible to local processes running as the same user (the key is
      // already readable to them in Keychain, so this adds no exposure).
      string account = Environment.UserName;
      // The item is stored under the current user name as the account and the provider's service
      // name; lookup and deletion match on the service name only.
      string args =
        $"add-generic-password -s {Quote(ServiceNameFor(provider))} -a {Quote(account)} -w {Quote(apiKey)} -U";
      var startInfo = new ProcessStartInfo(SecurityTool, args)
      {
        RedirectStandardOutput = true,
        RedirectStandardError = true,
        UseShellExecute = false,
        CreateNoWindow = true,
      };
      using var p = Process.Start(startInfo);
      p.StandardOutput.ReadToEnd();
      // Stderr is kept so a failure can report the tool's own message.
      string stderr = p.StandardError.ReadToEnd();
      p.WaitForExit();
      if (p.ExitCode != 0)
      {
        // Unlike TryGetKey, a failed store is reported to the caller.
        throw new InvalidOperationException(
          $"Failed to store key in macOS Keychain. security tool exit code {p.ExitCode}: {stderr}");
      }
    }

    public void DeleteKey(AiProvider provider)
    {
      try
      {
        var startInfo = new ProcessStartInfo(
          SecurityTool,
          $"delete-generic-password -s {Quote(ServiceNameFor(provider))}")
        {
          RedirectStandardOutput = true,
          RedirectStandardError = true,
          UseShellExecute = false,
          CreateNoWindow = true,
        };
        using var p = Process.Start(startInfo);
        p.StandardOutput.ReadToEnd();
        p.StandardError.ReadToEnd();
        p.WaitForExit();
        // The exit code is ignored; a missing key counts as deleted.
      }
      catch
      {
        // Nothing to delete on a broken install.
      }
    }

    /// <summary>
    /// Wraps the value in double quotes with backslashes and quotes escaped, so values containing
    /// spaces or quotes stay one argument.
    /// </summary>
    private static string Quote(string value) => "\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
  }

  /// <summary>
  /// Keys are stored as DPAPI-protected blobs, one file per provider, readable only by the same
  /// Windows user.
  /// </summary>
  public sealed class WindowsDpapiKeyStore : IAiKeyStore
  {
    /// <summary>
    /// The files live in a fixed subfolder of the user's roaming application-data directory.
    /// </summary>
    static string PathFor(AiProvider provider) => Path.Combine(
      Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
      "TelteRa", "Grasshopper2", FileNameFor(provider));

    /// <summary>
    /// File name per provider; an unlisted provider throws, which TryGetKey and DeleteKey catch.
    /// </summary>
    static string FileNameFor(AiProvider provider) => provider switch
    {
      AiProvider.Anthropic => "anthropic-key.dat",
      AiProvider.Google => "google-key.dat",
      AiProvider.OpenAi => "openai-key.dat",
      AiProvider.DeepSeek => "deepseek-key.dat",
      _ => throw new ArgumentOutOfRangeException(nameof(provider))
    };

    public string TryGetKey(AiProvider provider)
    {
      try
      {
        string path = PathFor(provider);
        if (!File.Exists(path))
        {
          return null;
        }
        // The whole file is the ciphertext, with no header; no extra entropy is used, so the user
        // scope alone protects it.
        byte[] ciphertext = File.ReadAllBytes(path);
        byte[] plaintext = ProtectedData.Unprotect(ciphertext, null, DataProtectionScope.CurrentUser);
        // The key is decoded as UTF-8, matching how SetKey encodes it.
        return Encoding.UTF8.GetString(plaintext);
      }
      catch
      {
        // Corrupt or belonging to a different user.
        return null;
      }
    }

    public void SetKey(AiProvider provider, string apiKey)
    {
      if (string.IsNullOrEmpty(apiKey))
      {
        throw new ArgumentException("API key must not be empty.", nameof(apiKey));
      }
      string path = PathFor(provider);
      string directory = Path.GetDirectoryName(path);
      // The folder is created on the first save.
      if (!Directory.Exists(directory))
      {
        Directory.CreateDirectory(directory);
      }
      byte[] plaintext = Encoding.UTF8.GetBytes(apiKey);
      byte[] ciphertext = ProtectedData.Protect(plaintext, null, DataProtectionScope.CurrentUser);
      // Any existing key for the provider is overwritten in full.
      File.WriteAllBytes(path, ciphertext);
    }

    public void DeleteKey(AiProvider provider)
    {
      try
      {
        string path = PathFor(provider);
        if (File.Exists(path))
        {
          File.Delete(path);
        }
      }
      catch
      {
        // Nothing to delete on a failed install.
      }
    }
  }
}
