using System.Security.Cryptography;
using System.Text;

namespace SolbeLor
{
  static class Globals
  {
    public static IDownloadManager DownloadManager => BitsDownloadManager.Instance;

    /// <summary>
    /// Lower-case hex SHA-256 of the text, used as a folder name in the download cache.
    /// </summary>
    public static string Hash(string text)
    {
      using (var sha = SHA256.Create())
      {
        var sb = new StringBuilder();
        foreach (var b in sha.ComputeHash(Encoding.UTF8.GetBytes(text)))
          sb.Append(b.ToString("x2"));
        return sb.ToString();
      }
    }
  }
}
