// Stand-in for the Ed (Monaco) editor control's signature parameter (Ed.Core.Models).
namespace Ed.Core.Models
{
  public class SignatureParameterInformation
  {
    public string Label { get; set; }
    public string Documentation { get; set; }
  }
}
