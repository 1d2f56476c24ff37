#if APP

using Grasshopper2.Extensions;
using System;

namespace Grasshopper2.Parsing
{
  /// <summary>
  /// Describes a single argument accepted by a scribble notation; the notation's parameter list
  /// is used to decide which of its arguments can be given positionally or by name.
  /// </summary>
  public sealed class ArgumentSyntax
  {
    internal readonly string[] _names;
    public static ArgumentSyntax Required(string description, params string[] names) => new ArgumentSyntax(description, true, names);
    public static ArgumentSyntax Optional(string description, params string[] names) => new ArgumentSyntax(description, false, names);
    
    private ArgumentSyntax(string description, bool mustExist, params string[] names) 
    {
      Description = description;
      MustExist = mustExist;
      _names = names ?? Array.Empty<string>();
    }

    /// <summary>
    /// Gets the argument's description, used in messages about this argument.
    /// </summary>
    public string Description { get; }

    /// <summary>Gets a value indicating whether this argument is required.</summary>
    public bool MustExist { get; }

    internal bool Matches(string name)
    {
      for (int i = 0; i < _names.Length; ++i)
        if (String.Equals(name, _names[i], StringComparison.InvariantCultureIgnoreCase))
          return true;
      return false;
    }
  }
}

#endif
