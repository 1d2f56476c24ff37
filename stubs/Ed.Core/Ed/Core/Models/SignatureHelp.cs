// Stand-in for the Ed (Monaco) editor control's signature help (Ed.Core.Models).
namespace Ed.Core.Models
{
  public class SignatureHelp
  {
    public int ActiveParameter { get; set; }
    public int ActiveSignature { get; set; }
    public SignatureInformation[] Signatures { get; set; }
  }
}
