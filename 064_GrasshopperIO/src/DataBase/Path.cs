using System;

namespace GrasshopperIO.DataBase
{
  /// <summary>
  /// Immutable sequence of names from a compared root down to a node or item, used to say where a
  /// difference lies. Internal, so that it never hides System.IO.Path from callers.
  /// </summary>
  internal sealed class Path
  {
    private readonly Name[] _names;

    public Path()
      : this(Array.Empty<Name>())
    {
    }

    private Path(Name[] names)
    {
      _names = names;
    }

    public static Path operator +(Path path, Name name)
    {
      var names = new Name[path._names.Length + 1];
      Array.Copy(path._names, names, path._names.Length);
      names[path._names.Length] = name;
      return new Path(names);
    }

    public override string ToString()
    {
      return _names.Length == 0 ? "root" : string.Join<Name>("→", _names);
    }
  }
}
