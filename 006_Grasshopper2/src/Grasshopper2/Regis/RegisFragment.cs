#if APP

using System;

namespace Grasshopper2.Regis
{
  public sealed class RegisFragment
  {
    public FragmentType Type { get; }
    public string Instruction { get; }
  }
}

#endif
