/*
 * Adapts Rhino Code storage extension filters into Eto file dialog filters and sets up dialogs
 * with them. SetFilter and SetFilters clear the dialog's filters and add one wrapper per extension
 * filter, dropping other filter kinds. They then select the filter matching the dialog's file name
 * extension. Wrappers compare equal by the storage filter they wrap, so the hash set in SetFilters
 * drops duplicates.
 */
using System.Diagnostics.CodeAnalysis;

using Eto.Forms;

using Rhino.Runtime.Code.Storage;

namespace RhinoCodePlatform.PriviZa.Storages;
/// <summary>
/// Sets the <see cref="IStorageExtensionFilter"/>
/// to a <see cref="FileFilter"/>, <see cref="IStorageExtensionFilter"/>
/// is part of the Rhino Code Platform.
/// </summary>
public sealed partial class EtoFileStorageSiteFilter : FileFilter
{
  /// <summary>The storage filter the dialog filter shows.</summary>
  public IStorageExtensionFilter StorageFilter { get; }

  public static void SetTitle(FileDialog dialog, string title)
  {
    // A null or empty title leaves the dialog's existing file name, which later drives filter
    // selection.
    if (string.IsNullOrEmpty(title))
      return;
    
    dialog.FileName = title;
  }

  public static void SetFilter(FileDialog dialog, IStorageFilter filter)
  {
    dialog.Filters.Clear();
    
    if (filter is IStorageExtensionFilter storageFilter)
    {
      dialog.Filters.Add(new EtoFileStorageSiteFilter(storageFilter));
    }

    SetSelectedFilter(dialog);
  }

  public static void SetFilters(
    FileDialog dialog,
    IEnumerable<IStorageFilter> filters,
    IStorageFilter defaultFilter)
  {
    var filterSet = new HashSet<EtoFileStorageSiteFilter>();
    // The default is added only if it is an extension filter present in filters; the loop below
    // then adds it again only as an ignored duplicate.
    if (defaultFilter is IStorageExtensionFilter defaultTypedFilter
        && filters.Contains(defaultFilter))
    {
      filterSet.Add(new EtoFileStorageSiteFilter(defaultTypedFilter));
    }

    foreach (var storageFilter in filters.OfType<IStorageExtensionFilter>())
    {
      filterSet.Add(new EtoFileStorageSiteFilter(storageFilter));
    }

    dialog.Filters.Clear();
    foreach (var filter in filterSet)
    {
      dialog.Filters.Add(filter);
    }

    SetSelectedFilter(dialog);
  }

  private static void SetSelectedFilter(FileDialog dialog)
  {
    // The extension is compared without its dot, so "model.3dm" gives "3dm"; when several filters
    // match, the last one wins because the loop never stops early.
    var ext = Path.GetExtension(dialog.FileName ?? string.Empty).Replace(".", "");
    var index = 0;
    foreach (var filter in dialog.Filters.OfType<EtoFileStorageSiteFilter>())
    {
      if (filter.StorageFilter.Extensions.Contains(ext))
        dialog.CurrentFilterIndex = index;
      index++;
    }
  }

  public EtoFileStorageSiteFilter(IStorageExtensionFilter filter)
  {
    StorageFilter = filter ?? throw new ArgumentNullException(nameof(filter));
    Name = filter.Description;
    // Eto filters take extensions with a leading dot, so "py" becomes ".py".
    Extensions = filter.Extensions.Select(ext => $".{ext}").ToArray();
  }

  public bool Equals(EtoFileStorageSiteFilter other)
  {
    return other is not null
           && StorageFilter.Equals(other.StorageFilter);
  }

  public override bool Equals(object? obj)
  {
    return Equals(obj as EtoFileStorageSiteFilter);
  }

  public override int GetHashCode() => StorageFilter.GetHashCode();

  public override string ToString() =>
    $"FileStorageSiteFilter {StorageFilter.Description}";
}
