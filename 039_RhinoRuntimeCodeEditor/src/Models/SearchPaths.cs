/*
 * Reads and writes lists of search paths kept in plain text files, one path per line, in a root
 * directory. By default the root is RhinoCode.Directory and the extension is "pth". Each file name
 * without its extension is parsed as a language spec. Reading collects the files whose spec
 * matches the requested one, highest spec first, and yields each line paired with its source file.
 * Writing builds the file name from the spec's taxon parts and version numbers and overwrites that
 * file with the given paths.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using Rhino.Runtime.Code.Languages;

// ReSharper disable once CheckNamespace
namespace Rhino.Runtime.Code.Editor.Models
{
  public class SearchPathSource
  {
    public string Location { get; }
    public LanguageSpec LanguageSpec { get; }

    public SearchPathSource(string location, LanguageSpec langSpec)
    {
      Location = location;
      LanguageSpec = langSpec;
    }

    public override string ToString()
    {
      return $"{LanguageSpec} @ {Location}";
    }
  }

  public class SearchPath
  {
    public string Path { get; }
    public SearchPathSource Source { get; }

    public SearchPath(string path, SearchPathSource source)
    {
      Path = path;
      Source = source;
    }

    public override string ToString()
    {
      return Path;
    }
  }

  public class SearchPaths
  {
    /// <summary>
    /// The shared default instance, rooted at RhinoCode.Directory, reads and writes files with the
    /// "pth" extension.
    /// </summary>
    public static SearchPaths Default { get; } = new SearchPaths(RhinoCode.Directory, "pth");

    protected readonly string m_pfilesRoot;
    protected readonly string m_pfilesExt;

    public SearchPaths(string pathFilesRoot, string pathFilesExtension)
    {
      m_pfilesRoot = pathFilesRoot;
      m_pfilesExt = pathFilesExtension;
    }

    public IEnumerable<SearchPath> GetSearchPaths(LanguageSpec langSpec)
    {
      return GetSearchPaths(langSpec, m_pfilesRoot);
    }

    /// <summary>
    /// The result is lazy: files are listed and read only as the result is enumerated, and paths
    /// are returned without being checked.
    /// </summary>
    public IEnumerable<SearchPath> GetSearchPaths(LanguageSpec langSpec, string rootPath)
    {
      foreach (var pfile in GetPathSources(rootPath, m_pfilesExt)
                 .Where(p => p.LanguageSpec.Matches(langSpec))
                 .OrderByDescending(p => p.LanguageSpec))
      {
        // A file that disappears between listing and reading is skipped. A file that fails to read
        // is logged and ends the whole enumeration, so later matching files are not read.
        if (File.Exists(pfile.Location))
        {
          string[] paths;
          try
          {
            paths = File.ReadAllLines(pfile.Location);
          }
          catch (Exception e)
          {
            RhinoCode.Logger.Error($"Error getting search paths: {pfile} | {e}");
            break;
          }
          foreach (string path in paths)
          {
            yield return new SearchPath(path, pfile);
          }
        }
      }
    }

    public void SetSearchPaths(LanguageSpec langSpec, IEnumerable<string> paths)
    {
      SetSearchPaths(langSpec, m_pfilesRoot, paths);
    }

    public void SetSearchPaths(LanguageSpec langSpec, string rootPath, IEnumerable<string> paths)
    {
      // GetPathSource throws when every taxon part is "*". That exception is raised outside the
      // try and reaches the caller, unlike write errors, which are only logged.
      var source = GetPathSource(langSpec, rootPath, m_pfilesExt);
      try
      {
        // FileMode.Create truncates an existing file, so the new list fully replaces the old one.
        using (var sw = new StreamWriter(File.Open(source.Location, FileMode.Create)))
        {
          foreach (string path in paths)
          {
            sw.WriteLine(path);
          }
        }
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error($"Error setting search paths: {source} | {e}");
      }
    }

    protected static IEnumerable<SearchPathSource> GetPathSources(string rootPath, string ext)
    {
      // Directory.GetFiles throws if the root does not exist, and that is not caught here. Files
      // whose names do not parse as a language spec are logged and skipped.
      foreach (string file in Directory.GetFiles(rootPath, $"*.{ext}"))
      {
        if (LanguageSpec.TryParse(Path.GetFileNameWithoutExtension(file), out var langSpec))
          yield return new SearchPathSource(file, langSpec);
        else
          RhinoCode.Logger.Error($"Error getting language spec: {file}");
      }
    }

    /// <summary>
    /// The file name leaves out taxon parts equal to "*" and version parts equal to -1. For
    /// example, developer "a", implementation "*", family "c" and version 3, 9, -1, -1 give
    /// "a.c-3.9.pth" in the root.
    /// </summary>
    protected static SearchPathSource GetPathSource(LanguageSpec spec, string rootPath, string ext)
    {
      var taxon = string.Join(".", new[]
       {
         spec.Taxon.Developer,
         spec.Taxon.Implementation,
         spec.Taxon.Family
       }.Where(s => s != "*"));
      if (string.IsNullOrEmpty(taxon)) throw new Exception("Can not create path file for any language");
      string version = string.Join(".", new[]
      {
        spec.Version.Major, spec.Version.Minor, spec.Version.Patch, spec.Version.Build
      }.Where(s => s != -1));
      var sb = new StringBuilder();
      sb.Append(taxon);
      // With no version parts left, the dash is left out too, giving a name such as "a.c.pth".
      if (!string.IsNullOrEmpty(version))
      {
        sb.Append('-');
        sb.Append(version);
      }
      sb.Append('.');
      sb.Append(ext);
      return new SearchPathSource(Path.Combine(rootPath, sb.ToString()), spec);
    }
  }
}
