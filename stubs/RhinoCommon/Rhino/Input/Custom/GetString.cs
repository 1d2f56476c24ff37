// Stand-in for the host SDK: Rhino.Input.Custom.GetString, asks for a string (or one of its options).
namespace Rhino.Input.Custom
{
  public class GetString : GetBaseClass
  {
    bool m_literal;

    public GetString() { }

    public void SetDefaultString(string defaultValue) => SetCommandPromptDefault(defaultValue);

    public GetResult Get()
    {
      m_literal = false;
      return Read();
    }

    public GetResult GetLiteralString()
    {
      m_literal = true;
      return Read();
    }

    internal override GetResult? Interpret(string answer)
    {
      m_string = m_literal ? answer : answer.Trim('"');
      return GetResult.String;
    }
  }
}
