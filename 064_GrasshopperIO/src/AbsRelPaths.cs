/*
 * Keeps a file location as an optional absolute path and an optional relative path, of which at
 * least one exists, and when both exist they must name the same file and extension. FromAbsolute
 * parses an absolute string and can derive the relative form from an origin through
 * FileSystemPath.MakeRelative. Resolve goes the other way and rebuilds an absolute path from the
 * relative one and a caller-supplied origin. The existence overload of Resolve picks whichever
 * candidate is on disk. Binary and Sml output write Absolute then Relative, each with a presence
 * marker, and the binary reader reads them back in that order.
 */
using System;
using System.IO;
using GrasshopperIO.DataBase;

namespace GrasshopperIO
{
  public sealed class AbsRelPaths : IEquatable<AbsRelPaths>
  {
    /// <summary>
    /// With a whitespace or null origin no relative part is derived. Example: absolute
    /// "C:/A/B/b.gh" with origin "C:/A/a.gh" shares the folders [C:, A] and yields the relative
    /// "./B/b.gh". A null or blank absolute makes the FileSystemPath constructor throw.
    /// </summary>
    public static AbsRelPaths FromAbsolute(string absolute, string origin = null)
    {
      var abs = new AbsRelPaths(new FileSystemPath(absolute), null);

      if (!string.IsNullOrWhiteSpace(origin))
        abs = abs.WithRelative(new FileSystemPath(origin));

      return abs;
    }

    public AbsRelPaths(FileSystemPath absolute, FileSystemPath relative)
    {
      // At least one part must be present, and each part must sit on the correct side of
      // IsAbsolute.
      if (absolute == null && relative == null)
        throw new ArgumentNullException("absolute");

      if (absolute != null && !absolute.IsAbsolute)
        throw new ArgumentException("The first argument must be an absolute uri.");

      if (relative != null && relative.IsAbsolute)
        throw new ArgumentException("The second argument must be a relative uri.");

      if (absolute != null && relative != null)
      {
        // The match ignores case, so "a.gh" and "./x/A.GH" are accepted together.
        if (!string.Equals(absolute.File, relative.File, StringComparison.OrdinalIgnoreCase) ||
            !string.Equals(absolute.Extension, relative.Extension, StringComparison.OrdinalIgnoreCase))
        {
          throw new ArgumentException(
            "The file name and extension of the absolute and relative paths must be the same.");
        }
      }

      Absolute = absolute;
      Relative = relative;
    }

    /// <summary>
    /// Reads the two paths with the same presence-flag layout that Write(BinaryWriter) produces,
    /// without the checks of the public constructor.
    /// </summary>
    internal AbsRelPaths(BinaryReader reader)
    {
      Absolute = Read(reader);
      Relative = Read(reader);
    }

    private static FileSystemPath Read(BinaryReader reader)
    {
      // A false flag means the path was null when written.
      if (!reader.ReadBoolean())
        return null;

      return FileSystemPath.Read(reader);
    }

    internal void Write(BinaryWriter writer)
    {
      Write(writer, Absolute);
      Write(writer, Relative);
    }

    internal void Write(SmlWriter.SmlAttribute attribute)
    {
      Write(attribute, Absolute);
      Write(attribute, Relative);
    }

    private void Write(BinaryWriter writer, FileSystemPath path)
    {
      if (path == null)
      {
        writer.Write(false);
        return;
      }

      writer.Write(true);
      FileSystemPath.Write(writer, path);
    }

    private void Write(SmlWriter.SmlAttribute attribute, FileSystemPath path)
    {
      // A null entry keeps the attribute at exactly two values, so position alone tells absolute
      // from relative.
      if (path == null)
      {
        attribute.Add(null);
        return;
      }

      FileSystemPath.Write(attribute, path);
    }

    public FileSystemPath Absolute { get; }
    public FileSystemPath Relative { get; }

    /// <summary>
    /// The name of the file, minus any directories and file extension.
    /// </summary>
    public string FileName => Relative?.File ?? Absolute?.File;

    /// <summary>
    /// The name of the extension, i.e. everything from the last period onwards.
    /// </summary>
    public string FileExtension => Relative?.Extension ?? Absolute?.Extension;

    public bool HasAbsolute => Absolute != null;
    public bool HasRelative => Relative != null;

    public bool HasBoth => Absolute != null && Relative != null;

    #region Methods
    /// <summary>
    /// Returns this unchanged when a relative path already exists. If the origin shares no leading
    /// folder, MakeRelative returns the absolute path itself, and the constructor then throws
    /// because the second argument is not relative.
    /// </summary>
    public AbsRelPaths WithRelative(FileSystemPath origin)
    {
      if (HasRelative)
        return this;

      if (!HasAbsolute)
        return this; //Extremely unlikely.

      FileSystemPath relative = FileSystemPath.MakeRelative(origin, Absolute);

      return new AbsRelPaths(Absolute, relative);
    }

    /// <returns>
    /// If <paramref name="origin"/> is null or no relative path is stored, the return value is the path stored in <see cref="Absolute"/> or 
    /// <see langword="null"/>. Otherwise the path stored in <see cref="Relative"/> resolved against the absolute origin is returned.
    /// Note that the returned path may not exist.
    /// </returns>
    public string Resolve(string origin, out string absolute, out string relative)
    {
      absolute = Absolute?.ToString();

      if (Relative == null || origin == null)
      {
        relative = null;
      }
      else
      {
        // MakeAbsolute drops the origin's file part first. Example: "../b.gh" against "C:/A/x.gh"
        // keeps [C:] and gives "C:/b.gh", printed with the platform separator.
        FileSystemPath rel = FileSystemPath.MakeAbsolute(Relative, new FileSystemPath(origin));

        relative = rel?.ToString();
      }

      // An empty resolution falls back to the stored absolute text, which may itself be null.
      if (string.IsNullOrWhiteSpace(relative))
        return absolute;

      return relative;
    }

    /// <summary>
    /// A relative candidate that exists on disk wins over the absolute one. Null means neither file
    /// was found.
    /// </summary>
    public string Resolve(string origin, out string absolute, out string relative, out bool absoluteExists, out bool relativeExists)
    {
      absoluteExists = false;
      relativeExists = false;

      Resolve(origin, out absolute, out relative);

      if (!string.IsNullOrWhiteSpace(absolute))
        absoluteExists = File.Exists(absolute);

      // When both strings name the same file, the earlier probe is reused instead of touching the
      // disk twice.
      if (string.Equals(absolute, relative, StringComparison.OrdinalIgnoreCase))
        relativeExists = absoluteExists;
      else if (!string.IsNullOrWhiteSpace(relative))
        relativeExists = File.Exists(relative);

      if (relativeExists)
        return relative;

      if (absoluteExists)
        return absolute;

      return null;
    }
    #endregion

    #region Type members
    public override int GetHashCode()
    {
      int h1 = Absolute == null ? 0 : Absolute.GetHashCode();
      int h2 = Relative == null ? 0 : Relative.GetHashCode();

      // Multiplying one side by 17 keeps a swapped pair from producing the same hash.
      return h1 ^ (h2 * 17);
    }

    public override string ToString()
    {
      // Each missing part is shown as "...", for example "C:\a.gh {...}".
      if (Absolute == null)
      {
        if (Relative == null)
          return "... {...}";

        return $"... {{{Relative}}}";
      }

      if (Relative == null)
        return $"{Absolute} {{...}}";

      return $"{Absolute} {{{Relative}}}";
    }

    public override bool Equals(object obj)
    {
      if (obj is AbsRelPaths pair)
        return Equals(pair);

      return false;
    }

    public bool Equals(AbsRelPaths other)
    {
      if (other == null)
        return false;

      // Reference equality covers the case where both are null. Otherwise the printed forms are
      // compared, ignoring case.
      if (!ReferenceEquals(Absolute, other.Absolute))
      {
        if (Absolute == null || other.Absolute == null)
          return false;

        if (!string.Equals(Absolute.ToString(), other.Absolute.ToString(), StringComparison.OrdinalIgnoreCase))
          return false;
      }

      if (!ReferenceEquals(Relative, other.Relative))
      {
        if (Relative == null || other.Relative == null)
          return false;

        if (!string.Equals(Relative.ToString(), other.Relative.ToString(), StringComparison.OrdinalIgnoreCase))
          return false;
      }

      return true;
    }
    #endregion
  }
}
