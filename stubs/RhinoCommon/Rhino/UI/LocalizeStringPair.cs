// Stand-in for the host SDK: Rhino.UI.LocalizeStringPair, an English string with its localized form.
namespace Rhino.UI
{
  public class LocalizeStringPair
  {
    public LocalizeStringPair(string english, string local)
    {
      English = english;
      Local = local;
    }

    public string English { get; }
    public string Local { get; }

    public override string ToString() => Local;
  }
}
