// Stand-in for SharpBits.Base.BitsFile, one file of a transfer job; no job exists here (see BitsJob).
namespace SharpBits.Base
{
  public abstract class BitsFile
  {
    public abstract string RemoteName { get; }
    public abstract string LocalName { get; }
  }
}
