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

    /// <summary>
    /// An argument read by a <see cref="Parsing.Parser"/>: its value is the text range of that parser.
    /// </summary>
    internal Argument(string name, Parser parser)
    {
      Name = name;
      Parser = parser;
    }

    public string Name { get; }
    public bool IsNamed => Name is not null;
    public Fragments Value { get; }
    public Parser Parser { get; }

    /// <summary>
    /// Parses the value of a parser argument as T; false when it is not one.
    /// </summary>
    public bool TryGet<T>(out T value)
    {
      var result = Parser.TryParse<T>();
      value = result.Success ? result.Value : default;
      return result.Success;
    }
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

    public bool IsEmpty => Value is null ? string.IsNullOrWhiteSpace(Parser.Text) : Value.Body.Length == 0;

    public override string ToString()
    {
      if (Name is null)
        return Value.Coverage();
      return Name + ": " + Value.Coverage();
    }
  }
}

#endif
