// Stand-in for SharpBits.Base.BitsFile, one file of a transfer job (see BitsJob). A download is
// written to a temporary file beside its local name and takes that name when the job is completed.
namespace SharpBits.Base
{
  public class BitsFile
  {
    internal BitsFile(string remoteName, string localName, string temporaryName)
    {
      RemoteName = remoteName;
      LocalName = localName;
      TemporaryName = temporaryName;
    }

    public string RemoteName { get; }
    public string LocalName { get; }

    internal string TemporaryName { get; }
    internal bool Transferred { get; set; }
  }
}
