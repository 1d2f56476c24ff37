/*
 * Pairs an absolute and a relative file-system path, at least one of them present, that must name
 * the same file. A relative path can be derived later from an origin with WithRelative, which
 * returns a new pair. Resolve goes the other way, turning the relative path back into an absolute
 * one against an origin and preferring it; its longer overload also checks which candidate exists
 * on disk. Pairs round-trip through a binary format in which each path is preceded by a presence
 * flag, and equality compares path strings ignoring case.
 */
using System;
using System.IO;

namespace GrasshopperIO
{
    /// <summary>
    /// Represents an absolute and relative Uri pair.
    /// The relative Uri may not be provided initially, but can then be promoted through the "WithRelative" method.
    /// </summary>
    public sealed class PathPair : IEquatable<PathPair>
    {
        #region static

        /// <summary>
        /// A null or whitespace origin leaves the pair without a relative path; otherwise the
        /// relative path is derived through WithRelative.
        /// </summary>
        public static PathPair FromAbsolute(string absolute, string origin = null)
        {
            var pair = new PathPair(new FileSystemPath(absolute), null);
            if (!string.IsNullOrWhiteSpace(origin))
            {
                pair = pair.WithRelative(new FileSystemPath(origin));
            }

            return pair;
        }

        #endregion

        #region construction

        /// <summary>
        /// At least one path must be given, and each must be of its expected kind. When both are
        /// given, their file names and extensions must match ignoring case.
        /// </summary>
        public PathPair(FileSystemPath absolute, FileSystemPath relative)
        {
            if (absolute is null && relative is null)
                throw new ArgumentNullException(nameof(absolute));
            if (absolute != null && !absolute.IsAbsolute)
                throw new ArgumentException("The first argument must be an absolute uri.");
            if (relative != null && relative.IsAbsolute)
                throw new ArgumentException("The second argument must be a relative uri.");
            if (absolute != null && relative != null)
            {
                if (!string.Equals(absolute.File, relative.File, StringComparison.OrdinalIgnoreCase)
                    || !string.Equals(absolute.Extension, relative.Extension, StringComparison.OrdinalIgnoreCase))
                    throw new ArgumentException("The file name and extension of the absolute and relative paths must be the same.");
            }
            Absolute = absolute;
            Relative = relative;
        }

        /// <summary>
        /// Reads the layout Write produces, Absolute first and then Relative, each behind a
        /// presence flag; the constructor's checks are not repeated here.
        /// </summary>
        internal PathPair(BinaryReader reader)
        {
            Absolute = Read(reader);
            Relative = Read(reader);
        }

        private static FileSystemPath Read(BinaryReader reader)
        {
            if (!reader.ReadBoolean()) return null;
            return FileSystemPath.Read(reader);
        }

        internal void Write(BinaryWriter writer)
        {
            Write(writer, Absolute);
            Write(writer, Relative);
        }

        /// <summary>
        /// A false flag alone stands for null; otherwise true comes before the path's own encoding.
        /// </summary>
        private void Write(BinaryWriter writer, FileSystemPath path)
        {
            if (path is null)
                writer.Write(false);
            else
            {
                writer.Write(true);
                FileSystemPath.Write(writer, path);
            }
        }

        #endregion

        #region ops

        public FileSystemPath Absolute { get; }

        public FileSystemPath Relative { get; }

        /// <summary>
        /// Returns the filename (including extension) common to both Relative and Absolute or null if both are null.
        /// </summary>
        public string FileName =>  Relative?.File ?? Absolute?.File;

        /// <summary>
        /// Returns the file extension common to both Relative and Absolute or null if both are null.
        /// </summary>
        public string FileExtension => Relative?.Extension ?? Absolute?.Extension;

        public bool HasAbsolute => !ReferenceEquals(Absolute, null);

        public bool HasRelative => !ReferenceEquals(Relative, null);

        public bool HasBoth => !ReferenceEquals(Absolute, null) && !ReferenceEquals(Relative, null);

        /// <summary>
        /// Returns this unchanged when a relative path already exists or there is no absolute path
        /// to derive from. The result goes through the constructor, so a derived path that is
        /// absolute or names a different file throws ArgumentException.
        /// </summary>
        public PathPair WithRelative(FileSystemPath origin)
        {
            // Do some early optimizations to back out of this method.
            if (HasRelative)
                return this;
            if (!HasAbsolute)
                return this;

            // Compute the relative Uri.
            var relative = FileSystemPath.MakeRelative(origin, Absolute);
            return new PathPair(Absolute, relative);
        }

        /// <summary>
        /// The out relative value is not Relative itself but Relative resolved against origin, and
        /// without an origin no resolution happens. It is returned when it is not blank; otherwise
        /// absolute is returned, which is null when Absolute is null.
        /// </summary>
        public string Resolve(string origin, out string absolute, out string relative)
        {
            absolute = Absolute?.ToString();
            if (Relative != null && origin != null)
            {
                var rel = FileSystemPath.MakeAbsolute(Relative, new FileSystemPath(origin));
                relative = rel?.ToString();
            }
            else
            {
                relative = null;
            }

            if (string.IsNullOrWhiteSpace(relative)) return absolute;
            return relative;
        }

        /// <summary>
        /// Prefers the resolved relative path, then the absolute one, counting each only if the
        /// file exists on disk, and returns null when neither does.
        /// </summary>
        public string Resolve(string origin, out string absolute, out string relative, out bool absoluteExists, out bool relativeExists)
        {
            absoluteExists = false;
            relativeExists = false;
            Resolve(origin, out absolute, out relative);
            if (!string.IsNullOrWhiteSpace(absolute))
                absoluteExists = System.IO.File.Exists(absolute);
            // When both strings match ignoring case, the earlier disk check is reused instead of a
            // second File.Exists call; two nulls also match, which leaves both flags false.
            if (string.Equals(absolute, relative, StringComparison.OrdinalIgnoreCase))
                relativeExists = absoluteExists;
            else if (!string.IsNullOrWhiteSpace(relative))
                relativeExists = System.IO.File.Exists(relative);

            if (relativeExists) return relative;
            if (absoluteExists) return absolute;
            return null;
        }

        #endregion

        #region hashing & object equality

        public override int GetHashCode()
        {
            var h1 = Absolute == null ? 0 : Absolute.GetHashCode();
            var h2 = Relative == null ? 0 : Relative.GetHashCode();
            // Multiplying the relative hash by 17 makes swapping the two paths change the hash in
            // most cases; overflow wraps in the default unchecked context.
            return h1 ^ (h2 * 17);
        }

        /// <summary>
        /// Each missing part prints as "...", and the relative part is wrapped in braces, so an
        /// absolute-only pair prints as its path followed by " {...}".
        /// </summary>
        public override string ToString()
        {
            if (Absolute == null)
            {
                if (Relative == null) return "... {...}";
                return $"... {{{Relative}}}";
            }
            else
            {
                if (Relative == null) return $"{Absolute} {{...}}";
                return $"{Absolute} {{{Relative}}}";
            }
        }

        public override bool Equals(object obj)
        {
            var pair = obj as PathPair;
            return pair != null && Equals(pair);
        }

        /// <summary>
        /// Each side counts as equal when both references are the same, including both null, or
        /// when their string forms match ignoring case.
        /// </summary>
        public bool Equals(PathPair other)
        {
            if (ReferenceEquals(other, null)) return false;
            if (!ReferenceEquals(Absolute, other.Absolute))
                if (!string.Equals(Absolute?.ToString(), other.Absolute?.ToString(), StringComparison.OrdinalIgnoreCase)) return false;
            if (!ReferenceEquals(Relative, other.Relative))
                if (!string.Equals(Relative?.ToString(), other.Relative?.ToString(), StringComparison.OrdinalIgnoreCase)) return false;
            return true;
        }

        #endregion
    }
}
