// Stand-in for the host SDK: Rhino.Marketplace.Pkcs7Verifier, the check of a cloud instance's signed
// identity document. Stand-in: nothing is verified here; every document fails.
namespace Rhino.Marketplace
{
  public static class Pkcs7Verifier
  {
    public static bool Verify(string document, string pkcs7) => false;
  }
}
