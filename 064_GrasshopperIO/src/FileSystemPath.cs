using System;
using System.Collections.Generic;
using System.IO;
using GrasshopperIO.DataBase;

namespace GrasshopperIO
{
  /// <summary>
  /// Represents a structured file system path.
  /// System paths are consisted of directories, files and extensions.
  /// </summary>
  public sealed class FileSystemPath : IEquatable<FileSystemPath>
  {
    private const char Separator = '/';
    private const char Alternate = '\\';
    private const string ThisFolder = ".";
    private const string ParentFolder = "..";

    /// <summary>
    /// Both slash kinds are accepted and stored as '/'. A trailing separator means a folder with an
    /// empty file and extension. Every path must end up with at least one folder, which becomes the
    /// root, so a bare name like "a.txt" fails validation.
    /// </summary>
    public FileSystemPath(string path)
    {
      if (string.IsNullOrWhiteSpace(path))
        throw new ArgumentNullException("path");

      //Normalise the representation.
      path = path.Replace(Alternate, Separator);

      //Split path into folders.
      string[] folders = path.Split(Separator);

      if (path[path.Length - 1] == Separator)
      {
        //File is supposed to be empty.
        //We don't want the extension either!

        File = string.Empty;
        Extension = string.Empty;

        //Drop the last folder and copy the rest.
        Folders = new string[folders.Length - 1];
        Array.Copy(folders, Folders, folders.Length - 1);
      }
      else
      {
        //Separate the last folder into a file name and an extension.
        //Extension can be empty. In extremely rare cases, file names may be empty as well.
        string dnf = folders[folders.Length - 1];
        // Only the last dot splits the name, so "a.tar.gz" gives File "a.tar" and Extension ".gz".
        // The extension keeps its leading dot.
        int dot = dnf.LastIndexOf('.');
        if (dot < 0)
        {
          File = dnf;
          Extension = string.Empty;
        }
        else
        {
          File = dnf.Substring(0, dot);
          Extension = dnf.Substring(dot);
        }

        //Drop the last folder and copy the rest.
        Folders = new string[folders.Length - 1];
        Array.Copy(folders, Folders, folders.Length - 1);
      }

      Validate();
    }

    /// <summary>
    /// This constructor does not validate. Callers that need the invariants call Validate
    /// themselves.
    /// </summary>
    private FileSystemPath(string[] folders, string file, string extension)
    {
      Folders = folders;
      File = file;
      Extension = extension;
    }

    #region Validation
    /// <summary>
    /// ValidateNulls must run first, because every later check indexes Folders[0] or reads File and
    /// Extension.
    /// </summary>
    private void Validate()
    {
      ValidateNulls();

      ValidateRoot();

      ValidateFolders();

      ValidateFile();

      ValidateExtension();
    }

    private void ValidateNulls()
    {
      if (Folders.Length == 0)
        throw new Exception("The 'Folders' portion of a path may not be null or empty.");

      for (int i = 0; i < Folders.Length; ++i)
      {
        if (Folders[i] == null)
          throw new Exception("The 'Folders' portion of a path may not contain null elements.");
      }

      if (File == null)
        throw new NullReferenceException("The 'File' portion of a path may not be null.");

      if (Extension == null)
        throw new NullReferenceException("The 'Extension' portion of a path may not be null.");
    }

    private void ValidateRoot()
    {
      // Folders[0] is the root. It may be ".", "..", empty for a rooted path like "/x", or a drive
      // with exactly one colon that is not its first character, like "C:".
      if (Folders[0] == ThisFolder)
        return;

      if (Folders[0] == ParentFolder)
        return;

      if (Folders[0] == string.Empty)
        return;

      //Root Folders[0] can either be empty (*nix root), a relative folder indicator, or contain a colon (absolute path).
      bool hasSep = false;
      for (int i = 0; i < Folders[0].Length; ++i)
      {
        if (Folders[0][i] != ':')
          continue;

        if (i == 0)
          throw new Exception(
            "The first element in the 'Folders' portion of a path may not start with a colon.");

        if (hasSep)
          throw new Exception(
            "The first element in the 'Folders' portion of a path may contain at most one colon.");

        hasSep = true;
      }

      if (!hasSep)
      {
        throw new Exception(
          "The first element in the 'Folders' portion of a path must either be empty, a relative folder indicator, or a drive name.");
      }
    }

    private void ValidateFolders()
    {
      // Any "." must be the root alone. ".." entries must form an unbroken run from the start, so
      // "../../a" is valid but "a/.." and "./.." are not.
      bool wasRelativeDot = Folders[0] == ThisFolder;
      bool wasRelativeDotDot = Folders[0] == ParentFolder;

      for (int i = 1; i < Folders.Length; ++i)
      {
        if (Folders[i] == ThisFolder)
          throw new Exception("The 'This Folder' relative path symbol may only occur at the start of the path.");

        if (Folders[i] == ParentFolder)
        {
          if (wasRelativeDot)
            throw new Exception(
              "The 'Parent Folder' relative path symbol may not follow a 'This Folder' relative path symbol.");

          if (!wasRelativeDotDot)
            throw new Exception(
              "The 'Parent Folder' relative path symbols must all occur at the start of the path.");
        }
        else
        {
          wasRelativeDot = false;
          wasRelativeDotDot = false;
        }
      }
    }

    private void ValidateFile()
    {
      if (File.Length > 0 && string.IsNullOrWhiteSpace(File))
        throw new Exception("The 'File' portion of a path may not contain only whitespace characters.");
    }

    private void ValidateExtension()
    {
      if (Extension.Length > 0)
      {
        if (Extension == ".")
          throw new Exception("The 'Extension' portion of a path may not contain only a period character.");

        if (char.IsWhiteSpace(Extension[Extension.Length - 1]))
          throw new Exception("The 'Extension' portion of a path may not end with any whitespace characters.");
      }
    }
    #endregion

    #region Serialisation
    internal static void Write(BinaryWriter writer, FileSystemPath path)
    {
      // The folder count is followed by each folder, then File and Extension, using BinaryWriter's
      // length-prefixed strings. Read expects exactly this order.
      writer.Write(path.Folders.Length);

      foreach (string folder in path.Folders)
        writer.Write(folder);

      writer.Write(path.File);
      writer.Write(path.Extension);
    }

    internal static void Write(SmlWriter.SmlAttribute attribute, FileSystemPath path)
    {
      var val = new System.Text.StringBuilder();

      // Folders, file and extension are joined by newlines. The extension is written last with no
      // trailing newline.
      foreach (string folder in path.Folders)
        val.AppendLine(folder);

      val.AppendLine(path.File);
      val.Append(path.Extension);

      attribute.Add(val.ToString());
    }

    internal static FileSystemPath Read(BinaryReader reader)
    {
      int cnt = reader.ReadInt32();
      if (cnt < 0)
        throw new InvalidDataException("The number of folders in a path may not be negative.");

      Stream stream = reader.BaseStream;
      // Every string takes at least one length byte, so a count larger than the bytes left must be
      // corrupt. This rejects huge counts before the loop allocates anything.
      if (stream != null && stream.CanSeek && cnt > stream.Length - stream.Position)
        throw new InvalidDataException("The number of folders in a path exceeds the available data.");

      var folders = new List<string>();
      for (int i = 0; i < cnt; ++i)
        folders.Add(reader.ReadString());

      string file = reader.ReadString();
      string extension = reader.ReadString();

      // Read data is not validated, so a path read from a stream may break the invariants the
      // string constructor enforces.
      return new FileSystemPath(folders.ToArray(), file, extension);
    }
    #endregion

    #region Properties
    /// <summary>
    /// Gets an ordered list of directories in this path.
    /// </summary>
    public string[] Folders { get; }

    /// <summary>
    /// Gets the name of the file.
    /// </summary>
    public string File { get; }

    /// <summary>
    /// Gets the file extension.
    /// </summary>
    public string Extension { get; }

    /// <summary>
    /// Gets whether this path contains either a file or extension name.
    /// </summary>
    public bool ContainsFile => !string.IsNullOrEmpty(File + Extension);

    /// <summary>
    /// Gets whether this path contains drive name.
    /// </summary>
    public bool ContainsDrive => Folders[0].IndexOf(':') > 0;

    /// <summary>
    /// Gets whether this path is absolute.
    /// </summary>
    public bool IsAbsolute => !IsRelative;

    /// <summary>
    /// Gets whether this path is relative.
    /// </summary>
    public bool IsRelative
    {
      // A path is relative only when its root is "." or "..". Everything else, including an empty
      // root, counts as absolute.
      get
      {
        return
          string.Equals(Folders[0], ThisFolder, StringComparison.Ordinal) ||
          string.Equals(Folders[0], ParentFolder, StringComparison.Ordinal);
      }
    }

    /// <summary>
    /// Gets the number of times this folder jumps above the parent folder.
    /// </summary>
    private int ParentCount
    {
      // -1 means an absolute path. 0 means a "./" path. Otherwise this is the length of the
      // leading ".." run, so "../../a/x" gives 2.
      get
      {
        if (Folders[0] == ThisFolder)
          return 0;

        if (Folders[0] == ParentFolder)
        {
          int ret = 1;
          for (int i = 1; i < Folders.Length; ++i)
          {
            if (Folders[i] != ParentFolder)
              break;

            ret++;
          }

          return ret;
        }

        return -1;
      }
    }
    #endregion

    #region Type members
    public override string ToString()
    {
      string separator = System.IO.Path.DirectorySeparatorChar.ToString();
      return ToString(separator, separator);
    }

    public string ToString(string directorySeparator, string fileSeparator)
    {
      // The separator before the file is always added. A folder-only path therefore ends in a
      // separator, and this output parses back to equal parts.
      return string.Join(directorySeparator, Folders) + 
            fileSeparator + 
            File +
            Extension;
    }

    public override int GetHashCode()
    {
      int hashCode = -1209562843;

      // Folders are hashed element by element and all strings ignore case, matching Equals.
      foreach (string folder in Folders)
        hashCode = (hashCode * -1521134295) + StringComparer.OrdinalIgnoreCase.GetHashCode(folder);
      hashCode = (hashCode * -1521134295) + StringComparer.OrdinalIgnoreCase.GetHashCode(File);
      hashCode = (hashCode * -1521134295) + StringComparer.OrdinalIgnoreCase.GetHashCode(Extension);
      return hashCode;
    }

    public override bool Equals(object obj)
    {
      if (obj is FileSystemPath path)
        return Equals(path);

      // Strings and Uris compare against the platform-separator form, ignoring case.
      string str = obj as string;
      if (str != null)
        return string.Equals(ToString(), str, StringComparison.OrdinalIgnoreCase);

      var uri = obj as Uri;
      if (uri != null)
      {
        var toString = ToString();
        if (string.Equals(toString, uri.ToString(), StringComparison.OrdinalIgnoreCase))
          return true;
        if (string.Equals(toString, uri.OriginalString, StringComparison.OrdinalIgnoreCase))
          return true;
        if (string.Equals(toString, Uri.EscapeDataString(uri.ToString()), StringComparison.OrdinalIgnoreCase))
          return true;

        return false;
      }

      return false;
    }

    public bool Equals(FileSystemPath other)
    {
      if (!string.Equals(File, other.File, StringComparison.OrdinalIgnoreCase))
        return false;
      if (!string.Equals(Extension, other.Extension, StringComparison.OrdinalIgnoreCase))
        return false;
      if (Folders.Length != other.Folders.Length)
        return false;
      for (int i = 0; i < Folders.Length; ++i)
      {
        if (!string.Equals(Folders[i], other.Folders[i], StringComparison.OrdinalIgnoreCase))
          return false;
      }

      return true;
    }
    #endregion

    #region Methods
    /// <summary>
    /// Gets a version of this path without the file part.
    /// </summary>
    public FileSystemPath WithoutFile()
    {
      if (!ContainsFile)
        return this;

      // Gives empty file and extension, the same as a folder path parsed from text. This is also
      // used as the origin inside MakeAbsolute.
      return new FileSystemPath(Folders, string.Empty, string.Empty);
    }

    public FileSystemPath WithFile(string name, string extension)
    {
      var path = new FileSystemPath(Folders, name, extension);
      path.ValidateFile();
      path.ValidateExtension();
      return path;
    }

    /// <param name="a">Absolute path to use as common origin.</param>
    /// <param name="b">Absolute path to turn into a relative path.</param>
    public static FileSystemPath MakeRelative(FileSystemPath a, FileSystemPath b)
    {
      if (a.IsRelative) throw new ArgumentException("The 'a' path must be absolute.");
      if (b.IsRelative) throw new ArgumentException("The 'b' path must be absolute.");

      // overlap counts the leading folders that match, ignoring case.
      int overlap = FindOverlap(a, b);

      //Both 'a' and 'b' have the same root.
      //If overlap is 0, then 'b' has a unique root and thus can't change any part.
      if (overlap == 0)
        return b;

      string[] folders;

      // If 'a' is C:/A/a.fmt and 'b' is C:/A/B/b.fmt, the overlap is 2, which equals a's folder
      // count, so the result is ./B/b.fmt.
      if (overlap == a.Folders.Length)
      {
        //'b' is contained in 'a'

        // {FOLDERS}/A/a.fmt
        // {FOLDERS}/A/B/b.fmt
        // ./B/b.fmt

        folders = new string[b.Folders.Length - overlap + 1];
        folders[0] = FileSystemPath.ThisFolder;
        Array.Copy(b.Folders, overlap, folders, 1, b.Folders.Length - overlap);
      }
      else
      {
        //Standard case, 'a' and 'b' may have different roots.
        folders = new string[(a.Folders.Length - overlap) + (b.Folders.Length - overlap)];

        // If 'a' is C:/A/X and 'b' is C:/B/y, the overlap is 1. One ".." fills the front, then the
        // rest of b, giving ../B/y.
        Array.Copy(b.Folders, overlap, folders, (a.Folders.Length - overlap), (b.Folders.Length - overlap));

        for (int i = 0; i < (a.Folders.Length - overlap); ++i)
          folders[i] = FileSystemPath.ParentFolder;
      }

      var path = new FileSystemPath(folders, b.File, b.Extension);
      path.Validate();

      return path;
    }

    private static int FindOverlap(FileSystemPath a, FileSystemPath b)
    {
      int overlap = 0;

      for (int i = 0; i < Math.Min(a.Folders.Length, b.Folders.Length); ++i)
      {
        if (!string.Equals(a.Folders[i], b.Folders[i], StringComparison.OrdinalIgnoreCase))
          break;

        overlap++;
      }

      return overlap;
    }

    /// <param name="from">Relative path to resolve.</param>
    /// <param name="origin">Origin to use to resolve the relative path.</param>
    public static FileSystemPath MakeAbsolute(FileSystemPath from, FileSystemPath origin)
    {
      if (from.IsAbsolute) throw new ArgumentException("The 'from' path may not be absolute.");
      if (origin.IsRelative) throw new ArgumentException("The 'origin' path must be absolute.");

      origin = origin.WithoutFile();

      int parent = from.ParentCount;

      if (parent < 0)
        throw new ArgumentException("The 'from' path may not be absolute.");

      string[] folders;

      // The "." root is skipped and the rest is appended to origin's folders.
      if (parent == 0)
      {
        //Normal case.
        folders = new string[origin.Folders.Length + (from.Folders.Length - 1)];
        Array.Copy(origin.Folders, folders, origin.Folders.Length);
        Array.Copy(from.Folders, 1, folders, origin.Folders.Length, from.Folders.Length - 1);
      }
      else
      {
        //Step 'parent' steps up first.
        folders = new string[(origin.Folders.Length - parent) + (from.Folders.Length - parent)];
        Array.Copy(origin.Folders, folders, origin.Folders.Length - parent);
        Array.Copy(from.Folders, parent, folders, origin.Folders.Length - parent, from.Folders.Length - parent);
      }
      
      var path = new FileSystemPath(folders, from.File, from.Extension);
      path.Validate();
      return path;
    }
    #endregion
  }
}
