/*
 * Binds the generic site aspect to storage-site libraries and a site filter aspect for example
 * items; subclasses supply the concrete item type, while this class fixes how the filter aspect
 * and the library are created.
 */
namespace Rhino.Runtime.Code.Editor.Aspects {
  using System;
  using System.Threading.Tasks;

  using Rhino.Runtime.Code.Editor.Models;
  using Rhino.Runtime.Code.Projects;
  using Rhino.Runtime.Code.Serialization;
  using Rhino.Runtime.Code.Storage;

  public interface IExamplesAspect : ISiteAspect { }
  public abstract class ExamplesAspect<TItem> :
    SiteAspect<IStorageSiteLibrary, ISiteFiltersAspect, TItem, IExampleItem>,
    IExamplesAspect where TItem : ExamplesAspect<TItem>.ExampleItem {

    public abstract class ExampleItem : SiteItem, IExampleItem {

      protected ExampleItem(ExamplesAspect<TItem> model, ILibraryPath path)
        : base(model, path) { }

      protected ExampleItem(ExamplesAspect<TItem> model, ICode code)
        : base(model, code) { }

      protected ExampleItem(Uri uri) : base(uri) { }
    }

    protected override ISiteFiltersAspect CreateFilterAspect() {
      return new SiteFiltersAspect<IExamplesAspect>(this, EnumerateProjectKind.Exclude);
    }

    protected override Task<IStorageSiteLibrary> CreateLibraryAsync(IStorageSite site, Uri directory) {
      // QueryFast runs synchronously on the calling thread; its result is only wrapped in a
      // completed task to satisfy the async signature.
      return Task.FromResult<IStorageSiteLibrary>(site.QueryFast(directory));
    }

    protected ExamplesAspect() { }
  }
}
