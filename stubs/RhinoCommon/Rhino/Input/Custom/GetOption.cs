// Stand-in for the host SDK: Rhino.Input.Custom.GetOption, asks only for one of its options.
namespace Rhino.Input.Custom
{
  public class GetOption : GetBaseClass
  {
    public GetOption() { }

    public GetResult Get() => Read();
  }
}
