namespace SolbeLor
{
  static class Crc32
  {
    /// <summary>
    /// The zip CRC-32 of the data, as a zip entry stores it.
    /// </summary>
    public static long Compute(byte[] data)
    {
      var crc = new ICSharpCode.SharpZipLib.Checksum.Crc32();
      crc.Update(data);
      return crc.Value;
    }
  }
}
