// Stand-in for the host scripting core (Rhino.Runtime.Code): a signature help item.

namespace Rhino.Runtime.Code.Languages;

public sealed class SignatureInfo
{
  public SignatureInfo(string label, string documentation, IEnumerable<SignatureParamInfo> parameters, int activeParameter)
  {
    Label = label;
    Documentation = documentation;
    Parameters = parameters?.ToArray() ?? Array.Empty<SignatureParamInfo>();
    ActiveParameter = activeParameter;
  }

  public string Label { get; }
  public string Documentation { get; }
  public SignatureParamInfo[] Parameters { get; }
  public int ActiveParameter { get; }
}
