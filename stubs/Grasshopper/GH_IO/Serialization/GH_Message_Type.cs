// Stand-in for the older node editor's SDK: the severity of a message logged while reading an archive.
namespace GH_IO.Serialization
{
  public enum GH_Message_Type
  {
    warning,
    error,
  }
}
