/*
 * A read-only storage site for files found under Rhino's configured search paths or the user's
 * Documents folder. Each lookup goes through TryFindRhinoFile, which resolves a URI to an existing
 * file and the base folder it was found in. Exists, IsBaseOf, Query, QueryFast and Load are built
 * on it, and Query, QueryFast and Load throw when nothing is found. Opening a dialog context,
 * revealing, moving and removing throw NotSupportedException.
 */
using Rhino.ApplicationSettings;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Registry;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Storage.Local;
using Rhino.UI;

namespace RhinoCodePlatform.PriviZa.Storages;

public sealed class RhinoFilesStorageSite : FileStorageSite
{
   public override StorageSiteIdentity Id { get; } = new("Rhino Files", "teltera.rhinoFiles.file");

   public override bool IsReadOnly { get; } = true;

   public RhinoFilesStorageSite()
   {

   }
   public override bool Exists(Uri uri)
   {
      return TryFindRhinoFile(uri, out _, out _);
   }

   /// <summary>
   /// The base URI is the search path or Documents folder where the file was found, not the file's
   /// own folder.
   /// </summary>
   public override bool IsBaseOf(Uri uri, out Uri? baseUri)
   {
      if (TryFindRhinoFile(uri, out _, out var searchPath))
      {
         baseUri = StorageExtensions.ToUri(searchPath!);

         return true;
      }

      baseUri = null;
      return false;
   }
   public override bool CanOpen<TParent>()
   {
      return false;
   }

   public override IStorageSiteLibrary Query(Uri uri, LanguageSpec languageSpec)
   {
      if (TryFindRhinoFile(uri, out _, out _))
      {
         // The library holds a single entry for the requested URI itself.
         return new SiteTemplateLibrary<StorageEntry>(uri, new StorageEntry(uri));
      }
      else
      {
         throw new StorageSiteException($"Uri does not exist ({uri})", uri);
      }
   }

   public override IStorageSiteFastLibrary QueryFast(Uri uri, LanguageSpec languageSpec)
   {
      if (TryFindRhinoFile(uri, out _, out _))
      {
         return new SiteTemplateFastLibrary<StorageEntry>(uri, new StorageEntry(uri));
      }
      else
      {
         throw new StorageSiteException($"Uri does not exist ({uri})", uri);
      }
   }

   public override FileStorage Load(Uri uri)
   {
      if (TryFindRhinoFile(uri, out var siteFile, out _))
      {
         // The resolved absolute file is loaded, so a relative URI loads from the first place it
         // was found.
         return base.Load(StorageExtensions.ToUri(siteFile!));
      }
      else
      {
         throw new StorageException($"File is not under rhino search paths ({uri})");
      }
   }

   public override IStorageSiteContext? Open<TControl>(TControl parent, StorageSiteTheme theme)
   {
      throw new NotSupportedException("This method is not supported.");
   }
   public override void Reveal<TParent>(Uri uri)
   {
      throw new NotSupportedException("This method is not supported.");
   }
   public override bool Move(Uri uri, Uri newUri)
   {
      throw new NotSupportedException("This method is not supported.");
   }
   public override bool Remove(Uri uri)
   {
      throw new NotSupportedException("This method is not supported.");
   }
   /// <summary>
   /// A rooted path matches when it starts with a search path, ignoring case, and the file exists.
   /// A relative path is tried under Documents and then under each search path in order. With no
   /// search paths configured the loop body never runs, so even a Documents file is not found.
   /// </summary>
   private static bool TryFindRhinoFile(Uri uri, out string? siteFile, out string? siteSearchPath)
   {
      var path = GetPath(uri);

      siteFile = null;
      siteSearchPath = null;

      foreach (var searchPath in GetSearchPaths())
      {
         if (Path.IsPathRooted(path))
         {
            if (path.StartsWith(searchPath, StringComparison.InvariantCultureIgnoreCase) && File.Exists(path))
            {
               siteFile = path;
               siteSearchPath = searchPath;

               return true;
            }

            continue;
         }

         var documents = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
         var documentsFile = Path.Combine(documents, path);

         if (File.Exists(documentsFile))
         {
            siteFile = documentsFile;
            siteSearchPath = documents;

            return true;
         }

         var siteForFile = Path.Combine(searchPath, path);

         if (File.Exists(siteForFile))
         {
            siteFile = siteForFile;
            siteSearchPath = searchPath;

            return true;
         }
      }

      return false;
   }

   /// <summary>
   /// Trailing separators are trimmed so that the prefix test and Path.Combine see search paths in
   /// one form.
   /// </summary>
   private static IEnumerable<string> GetSearchPaths()
   {
      var searchPaths = FileSettings.GetSearchPaths();

      foreach (var searchPath in searchPaths)
      {
         yield return searchPath.TrimEndingPathSeparator();
      }
   }

   /// <summary>
   /// Rooted paths go through GetFullPath, so segments like .. resolve before the prefix test.
   /// Relative paths are returned as they are.
   /// </summary>
   private static string GetPath(Uri uri)
   {
      var path = uri.ExpandPath().TrimEndingPathSeparator();

      if (Path.IsPathRooted(path))
      {
         return Path.GetFullPath(path);
      }

      return path;
   }
}
