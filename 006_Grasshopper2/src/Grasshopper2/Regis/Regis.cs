#if APP

using Grasshopper2.Extensions;

namespace Grasshopper2.Regis
{
  public sealed partial class Regis
  {

    private readonly RegisFragment[] _fragments;

    private Regis(RegisFragment[] fragments)
    {
      if (fragments.IsNullOrEmpty())
        fragments = new RegisFragment[0];
      _fragments = fragments;
    }

    public bool NextMatch(string text, int index, out int start)
    {
      return NextMatch(text, index, out start, out _);
    }
  }
}

#endif
