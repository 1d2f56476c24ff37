/*
 * Shows Eto open, save and folder dialogs for a file storage site, and passes each chosen file to
 * the site's Load, for both loading and storing. Two static values are shared by every context.
 * One is the last directory, applied before a dialog shows and updated after OK. The other is the
 * last filter picked from a filter list, passed to SetFilters so the dialog can preselect it.
 * Cancelling a dialog gives null, or an empty sequence for LoadMany.
 */
using Eto.Forms;
using Rhino.Runtime.Code.Registry;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Storage.Local;
using RhinoCodeEditor.UI;

namespace RhinoCodePlatform.PriviZa.Storages;

public sealed class EtoFileStorageSiteContext : StorageSiteContext<Control>
{
   private readonly EtoFileStorageSite _site;

   public EtoFileStorageSiteContext(EtoFileStorageSite site, Control? parent) : base(parent)
   {
      _site = site;
   }

   /// <summary>
   /// Held weakly, so once nothing else references the filter, GetLastUsedFilter returns null and
   /// no filter is preselected. It starts with no target.
   /// </summary>
   private static WeakReference<IStorageFilter> s_lastUsedFilter = new(null!);

   private static IStorageFilter? GetLastUsedFilter()
   {
      return s_lastUsedFilter.TryGetTarget(out var filter) ? filter : null;
   }

   private static void SetLastUsedFilter(IStorageFilter filter)
   {
      s_lastUsedFilter = new WeakReference<IStorageFilter>(filter);
   }

   /// <summary>
   /// Open and save dialogs share this value, so a folder chosen for saving also seeds the next
   /// open dialog, and the other way round.
   /// </summary>
   private static Uri? s_lastDirectoryUri = null;

   /// <summary>
   /// If the file name has no directory part or cannot form a URI, the exception is swallowed and
   /// the previous directory stays.
   /// </summary>
   private static void SetLastUsedLoadUri(OpenFileDialog dialog)
   {
      try
      {
         s_lastDirectoryUri = new Uri(Path.GetDirectoryName(dialog.FileName)!);
      }
      catch
      {
         /****/
      }
   }
   /// <summary>
   /// Any failure while setting the directory is ignored, and the dialog opens at its default
   /// location.
   /// </summary>
   private static void ApplyLastUsedLoadUri(OpenFileDialog dialog)
   {
      try
      {
         if (s_lastDirectoryUri is not null)
         {
            dialog.Directory = s_lastDirectoryUri;
         }
      }
      catch
      {
         /****/
      }
   }

   private static void SetLastUsedStoreUri(SaveFileDialog dialog)
   {
      try
      {
         s_lastDirectoryUri = new Uri(Path.GetDirectoryName(dialog.FileName)!);
      }
      catch
      {
         /****/
      }
   }
   private static void ApplyLastUsedStoreUri(SaveFileDialog dialog)
   {
      try
      {
         if (s_lastDirectoryUri is not null)
         {
            dialog.Directory = s_lastDirectoryUri;
         }
      }
      catch
      {
         /****/
      }
   }
   public override IStorage? Load(string prompt)
   {
      var dlg = new OpenFileDialog()
      {
         Title = prompt,
         MultiSelect = false
      };

      ApplyLastUsedLoadUri(dlg);

      if (dlg.ShowDialog(m_parent) == DialogResult.Ok)
      {
         SetLastUsedLoadUri(dlg);

         // The chosen path goes to the site's Load as a URI. The Load overloads differ only in the
         // filters given to the dialog.
         return _site.Load(new Uri(dlg.FileName));
      }

      return null;
   }
   public override IStorage? Load(IStorageFilter filter, string prompt)
   {
      var dlg = new OpenFileDialog()
      {
         Title = prompt,
         MultiSelect = false
      };

      ApplyLastUsedLoadUri(dlg);
      EtoFileStorageSiteFilter.SetFilter(dlg, filter);

      if (dlg.ShowDialog(m_parent) == DialogResult.Ok)
      {
         SetLastUsedLoadUri(dlg);

         return _site.Load(new Uri(dlg.FileName));
      }

      return null;
   }
   public override IStorage? Load(IEnumerable<IStorageFilter> filters, string prompt)
   {
      var dlg = new OpenFileDialog()
      {
         Title = prompt,
         MultiSelect = false
      };

      ApplyLastUsedLoadUri(dlg);
      // The filter remembered from an earlier list choice, if still alive, is passed along for
      // preselection.
      EtoFileStorageSiteFilter.SetFilters(dlg, filters, GetLastUsedFilter());

      if (dlg.ShowDialog(m_parent) == DialogResult.Ok)
      {
         // Only a choice wrapped as EtoFileStorageSiteFilter is remembered, and the inner storage
         // filter is stored, not the Eto wrapper.
         if (dlg.CurrentFilter is EtoFileStorageSiteFilter storageFilter)
         {
            SetLastUsedFilter(storageFilter.StorageFilter);
         }

         SetLastUsedLoadUri(dlg);

         return _site.Load(new Uri(dlg.FileName));
      }

      return null;
   }

   /// <summary>
   /// An iterator: the dialog appears only when the caller starts enumerating, and each file is
   /// loaded when its turn comes in the loop.
   /// </summary>
   public override IEnumerable<IStorage> LoadMany(string prompt)
   {
      var dlg = new OpenFileDialog()
      {
         Title = prompt,
         MultiSelect = true
      };

      ApplyLastUsedLoadUri(dlg);

      if (dlg.ShowDialog(m_parent) == DialogResult.Ok)
      {
         SetLastUsedLoadUri(dlg);

         var names = dlg.Filenames;

         foreach (var filename in names)
         {
            yield return _site.Load(new Uri(filename));
         }
      }
   }
   public override IEnumerable<IStorage> LoadMany(IStorageFilter filter, string prompt)
   {
      var dlg = new OpenFileDialog()
      {
         Title = prompt,
         MultiSelect = true
      };

      ApplyLastUsedLoadUri(dlg);
      EtoFileStorageSiteFilter.SetFilter(dlg, filter);

      if (dlg.ShowDialog(m_parent) == DialogResult.Ok)
      {
         SetLastUsedLoadUri(dlg);

         var names = dlg.Filenames;

         foreach (var filename in names)
         {
            yield return _site.Load(new Uri(filename));
         }
      }
   }

   public override IEnumerable<IStorage> LoadMany(IEnumerable<IStorageFilter> filters, string prompt)
   {
      var dlg = new OpenFileDialog()
      {
         Title = prompt,
         MultiSelect = true
      };

      ApplyLastUsedLoadUri(dlg);
      EtoFileStorageSiteFilter.SetFilters(dlg, filters, GetLastUsedFilter());

      if (dlg.ShowDialog(m_parent) == DialogResult.Ok)
      {
         if (dlg.CurrentFilter is EtoFileStorageSiteFilter storageFilter)
         {
            SetLastUsedFilter(storageFilter.StorageFilter);
         }

         SetLastUsedLoadUri(dlg);

         var names = dlg.Filenames;

         foreach (var filename in names)
         {
            yield return _site.Load(new Uri(filename));
         }
      }
   }

   /// <summary>
   /// The target is picked with a save dialog, and the result is whatever the site's Load returns
   /// for that path.
   /// </summary>
   public override IStorage? Store(string prompt, string title)
   {
      var dlg = new SaveFileDialog()
      {
         Title = prompt,
      };

      EtoFileStorageSiteFilter.SetTitle(dlg, title);
      ApplyLastUsedStoreUri(dlg);

      if (dlg.ShowDialog(m_parent) == DialogResult.Ok)
      {
         SetLastUsedStoreUri(dlg);

         return _site.Load(new Uri(dlg.FileName));
      }

      return null;
   }

   public override IStorage? Store(IStorageFilter filter, string prompt, string title)
   {
      var dlg = new SaveFileDialog()
      {
         Title = prompt,
      };

      EtoFileStorageSiteFilter.SetTitle(dlg, title);
      ApplyLastUsedStoreUri(dlg);

      // A read-only filter is refused with an exception before the dialog is shown.
      if (filter.IsReadOnly)
      {
         throw new Exception("Storage filter is ReadOnly");
      }

      EtoFileStorageSiteFilter.SetFilter(dlg, filter);

      if (dlg.ShowDialog(m_parent) == DialogResult.Ok)
      {
         SetLastUsedStoreUri(dlg);

         return _site.Load(new Uri(dlg.FileName));
      }

      return null;
   }

   public override IStorage? Store(IEnumerable<IStorageFilter> filters, string prompt, string title)
   {
      var dlg = new SaveFileDialog()
      {
         Title = prompt
      };

      EtoFileStorageSiteFilter.SetTitle(dlg, title);
      ApplyLastUsedStoreUri(dlg);
      // Read-only filters are left out of the list here instead of causing an exception.
      EtoFileStorageSiteFilter.SetFilters(dlg, filters.Where(sf => !sf.IsReadOnly), GetLastUsedFilter());

      if (dlg.ShowDialog(m_parent) == DialogResult.Ok)
      {
         if (dlg.CurrentFilter is EtoFileStorageSiteFilter storageFilter)
         {
            SetLastUsedFilter(storageFilter.StorageFilter);
         }

         SetLastUsedStoreUri(dlg);

         return _site.Load(new Uri(dlg.FileName));
      }

      return null;
   }

   /// <summary>
   /// The remembered directory is neither applied nor updated here. Null comes back on cancel, when
   /// no directory is set, or when ToUri gives null.
   /// </summary>
   public override Uri? GetPath(string prompt)
   {
      var dlg = new SelectFolderDialog() { Title = prompt };

      if (dlg.ShowDialog(m_parent) == DialogResult.Ok)
      {
         if (dlg.Directory is string dir)
         {
            var result = StorageExtensions.ToUri(dir);

            if (result is not null)
            {
               return result;
            }
         }
      }

      return null;
   }
}
