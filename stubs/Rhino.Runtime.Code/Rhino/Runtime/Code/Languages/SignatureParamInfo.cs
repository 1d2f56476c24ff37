// Stand-in for the host scripting core (Rhino.Runtime.Code): a parameter of a signature help item.

namespace Rhino.Runtime.Code.Languages;

public sealed class SignatureParamInfo
{
  public SignatureParamInfo(string label, string description)
  {
    Name = label;
    Description = description;
  }

  public string Name { get; }
  public string Description { get; }
}
