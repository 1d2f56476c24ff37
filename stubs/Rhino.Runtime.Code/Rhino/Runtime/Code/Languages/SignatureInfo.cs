// Stand-in for the host scripting core (Rhino.Runtime.Code): a signature help item.

namespace Rhino.Runtime.Code.Languages;

/// <summary>
/// Signature help entry; null parameters become an empty array.
/// </summary>
public sealed class SignatureInfo
{
  public SignatureInfo(string label, string documentation, IEnumerable<SignatureParamInfo> parameters, int activeParameter)
  {
    Text = label;
    Description = documentation;
    Parameters = parameters?.ToArray() ?? Array.Empty<SignatureParamInfo>();
    ParameterIndex = activeParameter;
  }

  public string Text { get; }
  public string Description { get; }
  public SignatureParamInfo[] Parameters { get; }
  public int ParameterIndex { get; }
}
