// Stand-in for the host scripting core (Rhino.Runtime.Code): data to store.

namespace Rhino.Runtime.Code.Storage;

public class StorageData
{
  public static StorageData Empty { get; } = new StorageData(Array.Empty<byte>());

  public StorageData(byte[] bytes) { Bytes = bytes ?? Array.Empty<byte>(); }

  public byte[] Bytes { get; }

  /// <summary>The data whose Base64 form is <paramref name="base64"/>.</summary>
  public static StorageData FromBase64(string base64) => new StorageData(Convert.FromBase64String(base64 ?? string.Empty));

  public string ToBase64() => Convert.ToBase64String(Bytes);
  public static string ToBase64(byte[] bytes) => Convert.ToBase64String(bytes ?? Array.Empty<byte>());
  public static byte[] BytesFromBase64(string base64) => Convert.FromBase64String(base64 ?? string.Empty);

  /// <summary>True when <paramref name="data"/> is Base64 text (ASCII, whole 4-character groups).</summary>
  public static bool IsBase64Encoded(byte[] data)
  {
    var chars = (data ?? Array.Empty<byte>()).Where(b => !char.IsWhiteSpace((char)b)).ToArray();
    return chars.Length > 0 && chars.Length % 4 == 0
        && Enumerable.Reverse(chars).SkipWhile(b => b == '=').All(b => b is >= (byte)'A' and <= (byte)'Z' or >= (byte)'a' and <= (byte)'z' or >= (byte)'0' and <= (byte)'9' or (byte)'+' or (byte)'/');
  }
}
