/*
 * Wires the site aspect for explorer items much as the examples aspect does. Filter languages come
 * from every registered language, and the languages offered for adding depend on whether the
 * aspect is mutable. The filter aspect is built with EnumerateProjectKind.Include rather than
 * Exclude.
 */
namespace Rhino.Runtime.Code.Editor.Aspects {
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Threading.Tasks;

  using Rhino.Runtime.Code.Editor.Models;
  using Rhino.Runtime.Code.Languages;
  using Rhino.Runtime.Code.Projects;
  using Rhino.Runtime.Code.Registry;
  using Rhino.Runtime.Code.Serialization;
  using Rhino.Runtime.Code.Storage;

  public interface IExplorerAspect : ISiteAspect {}

  public abstract class ExplorerAspect<TItem> :
    SiteAspect<IStorageSiteLibrary, ISiteFiltersAspect, TItem, IExplorerItem>,
    IExplorerAspect where TItem : ExplorerAspect<TItem>.ExplorerItem {

    public override IEnumerable<LanguageRegistryEntry> GetFilterLanguages() {
      // This is an iterator, so the registry is queried each time the sequence is enumerated, not
      // when the method is called.
      foreach (var x in RhinoCode.Languages.QueryRegistered())
        yield return x;
    }

    public override IEnumerable<LanguageRegistryEntry> GetAddLanguages() {
      // A non-mutable aspect offers no languages to add; a mutable one offers only registered
      // languages that have a text editor.
      if (IsMutable)
        return RhinoCode.Languages.QueryRegisteredWithTextEditor();

      return Enumerable.Empty<LanguageRegistryEntry>();
    }

    public abstract class ExplorerItem : SiteItem, IExplorerItem {

      protected ExplorerItem(ExplorerAspect<TItem> model, ILibraryPath path)
        : base(model, path) { }

      protected ExplorerItem(ExplorerAspect<TItem> model, ICode code)
        : base(model, code) { }

      protected ExplorerItem(Uri uri) : base(uri) { }
    }

    protected override ISiteFiltersAspect CreateFilterAspect() {
      return new SiteFiltersAspect<IExplorerAspect>(this, EnumerateProjectKind.Include);
    }

    protected override Task<IStorageSiteLibrary> CreateLibraryAsync(IStorageSite site, Uri directory) {
      return Task.FromResult<IStorageSiteLibrary>(site.QueryFast(directory));
    }

    protected ExplorerAspect() { }
  }
}
