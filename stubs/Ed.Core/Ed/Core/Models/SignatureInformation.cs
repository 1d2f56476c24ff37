// Stand-in for the Ed (Monaco) editor control's signature (Ed.Core.Models).
namespace Ed.Core.Models
{
  public class SignatureInformation
  {
    public string Label { get; set; }
    public string Documentation { get; set; }
    public int ActiveParameter { get; set; }
    public SignatureParameterInformation[] Parameters { get; set; }
  }
}
