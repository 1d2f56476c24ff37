// Stand-in for the host scripting core (Rhino.Runtime.Code): text data to store (UTF-8).

namespace Rhino.Runtime.Code.Storage;

public class StorageCharData : StorageData
{
  public StorageCharData(string text) : base(Encoding.UTF8.GetBytes(text ?? string.Empty)) { }

  public StorageCharData(byte[] bytes) : base(bytes) { }

  /// <summary>The text (without a byte order mark).</summary>
  public string Characters => GetCharacters(Bytes);

  /// <summary>The data without a UTF-8 byte order mark.</summary>
  public StorageCharData WithoutBOM() => new StorageCharData(Characters);

  /// <summary>The Base64 form of the UTF-8 bytes of <paramref name="text"/>.</summary>
  public static string ToBase64(string text) => text.ToBase64();

  /// <summary>The text's UTF-8 bytes.</summary>
  public static byte[] GetBytes(string text) => Encoding.UTF8.GetBytes(text ?? string.Empty);

  /// <summary>The text of UTF-8 data, without a byte order mark.</summary>
  public static string GetCharacters(byte[] data)
  {
    if (data is null || data.Length == 0) return string.Empty;
    int start = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
    return Encoding.UTF8.GetString(data, start, data.Length - start);
  }

  /// <summary>The text of Base64-encoded UTF-8 data.</summary>
  public static string StringFromBase64Chars(string base64) => GetCharacters(Convert.FromBase64String(base64));

  /// <summary>The characters of Base64-encoded UTF-8 data.</summary>
  public static StorageCharData FromBase64Chars(string base64) => new StorageCharData(Convert.FromBase64String(base64 ?? string.Empty));

  /// <summary>A hash of <paramref name="text"/> (SHA-256, hex).</summary>
  public static string ComputeSignature(string text)
  {
    using var sha = System.Security.Cryptography.SHA256.Create();
    var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty));
    return BitConverter.ToString(hash).Replace("-", string.Empty);
  }
}
