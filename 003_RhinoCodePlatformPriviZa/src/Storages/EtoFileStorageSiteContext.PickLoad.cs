/*
 * Shows an Eto open-file dialog with multiple selection, seeded with the last used load location,
 * and lazily yields one storage per chosen file, loaded through the site. Because each method is
 * an iterator, the dialog appears only when the result is first enumerated. A cancelled dialog
 * yields nothing and leaves the remembered location unchanged.
 */
using System.Collections.Generic;
using Eto.Forms;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Storage.Local;

namespace RhinoCodePlatform.PriviZa.Storages
{
  public sealed partial class EtoFileStorageSiteContext : StorageSiteContext<Control>
  {
    public override IEnumerable<IStorage> PickLoad(string prompt = default)
    {
      var od = new OpenFileDialog() { Title = prompt, MultiSelect = true };
      ApplyLastUsedLoadUri(od);
      if (DialogResult.Ok != od.ShowDialog(m_parent)) yield break;

      SetLastUsedLoadUri(od);
      foreach (var entry in od.Filenames) yield return _site.Load(new System.Uri(entry));
    }

    public override IEnumerable<IStorage> PickLoad(StorageFilter filter, string prompt = default)
    {
      var od = new OpenFileDialog() { Title = prompt, MultiSelect = true };
      ApplyLastUsedLoadUri(od);
      EtoFileStorageSiteFilter.SetFilter(od, filter);
      if (DialogResult.Ok != od.ShowDialog(m_parent)) yield break;

      SetLastUsedLoadUri(od);
      foreach (var entry in od.Filenames) yield return _site.Load(new System.Uri(entry));
    }

    public override IEnumerable<IStorage> PickLoad(IEnumerable<StorageFilter> filters, string prompt = default)
    {
      var od = new OpenFileDialog() { Title = prompt, MultiSelect = true };
      ApplyLastUsedLoadUri(od);
      EtoFileStorageSiteFilter.SetFilters(od, filters, GetLastUsedFilter());
      if (DialogResult.Ok != od.ShowDialog(m_parent)) yield break;

      // Only this overload remembers the chosen filter, and only when it is the site's filter
      // wrapper, so the next call can preselect it.
      if (od.CurrentFilter is EtoFileStorageSiteFilter f) SetLastUsedFilter(f.StorageFilter);
      SetLastUsedLoadUri(od);
      foreach (var entry in od.Filenames) yield return _site.Load(new System.Uri(entry));
    }
  }
}
