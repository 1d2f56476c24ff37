// Stand-in for the older node editor's SDK: a named, typed value stored in an archive chunk.
namespace GH_IO.Serialization
{
  public class GH_Item
  {
    public GH_Item(string name, object data)
    {
      Name = name;
      InternalData = data;
    }

    public string Name { get; }
    public object InternalData { get; }
  }
}
