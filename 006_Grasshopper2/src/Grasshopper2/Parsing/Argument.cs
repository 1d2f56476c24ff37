#if APP

using Grasshopper2.Extensions;
using System;

namespace Grasshopper2.Parsing
{
  public sealed class Argument
  {
    internal Argument(string name, Fragment at, Fragments value)
    {
      Name = name;
      At = at;
      Value = value;
    }

    public string Name { get; }
    public bool IsNamed => Name is not null;
    public Fragments Value { get; }
    public Fragment At { get; }
    public bool Matches(params string[] names)
    {
      if (Name is null || names is null)
        return false;

      for (int i = 0; i < names.Length; ++i)
        if (String.Equals(Name, names[i], StringComparison.InvariantCultureIgnoreCase))
          return true;
      return false;
    }

    public bool IsEmpty => Value.Body.Length == 0;

    public override string ToString()
    {
      if (Name is null)
        return Value.Coverage();
      return Name + ": " + Value.Coverage();
    }
  }
}

#endif
