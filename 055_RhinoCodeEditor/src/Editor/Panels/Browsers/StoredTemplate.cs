/*
 * Code template entries and a template library. StoredTemplateLibrary passes every path query,
 * code query, traversal and lookup to its inner library and wraps each returned ICode in a new
 * StoredTemplate, keeping paths and shelf paths unchanged. StoredTemplate.CreateCode gives the
 * entry a fresh Id before creating the code, then unstores the result, so each use of a template
 * yields a separate unstored code instead of the stored template itself.
 */
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Storage;

using System;
using System.Collections.Generic;
using System.Linq;

namespace RhinoCodeEditor.Editor.Panels.Browsers
{
  internal sealed class StoredTemplate : StorageEntry
  {
    public StoredTemplate(ICode icode) : base(icode) { }

    public StoredTemplate(ICode icode, Uri uri) : base(icode, uri) { }


    public override Rhino.Runtime.Code.Code CreateCode()
    {
      // A new Guid is assigned on every call before base.CreateCode runs. Creating code twice from
      // one template gives two different Ids, and the entry itself keeps the last one.
      Id = Guid.NewGuid();
      var code = base.CreateCode();
      code.Unstore();
      return code;
    }

  }

  internal sealed class StoredTemplateLibrary : StoredFastLibrary<ILibraryPath, StoredTemplate>
  {
    public StoredTemplateLibrary(IStorageSite site, Uri baseUri, Rhino.Runtime.Code.Languages.LanguageSpec languageSpec)
      : base(site, baseUri, languageSpec)
    {

    }

    public override IEnumerable<ILibraryPath> GetPaths() => m_library.GetPaths();

    public override IEnumerable<ILibraryPath> GetPaths(ILibraryPath path) => m_library.GetPaths(path);

    /// <summary>
    /// Select is deferred, so the inner codes are wrapped lazily, and each enumeration creates new
    /// StoredTemplate objects.
    /// </summary>
    public override IEnumerable<StoredTemplate> GetCodes() => m_library.GetCodes().Select(c => new StoredTemplate(c));

    public override IEnumerable<StoredTemplate> GetCodes(ILibraryPath path) => m_library.GetCodes(path).Select(c => new StoredTemplate(c));


    public override LibraryShelf<ILibraryPath, StoredTemplate> Traverse()
    {
      var t = m_library.Traverse();
      // The shelf keeps the inner shelf's path and subpaths as they are; only its codes are
      // wrapped, and lazily.
      return new LibraryShelf<ILibraryPath, StoredTemplate>(t.Path, t.GetPaths(), t.GetCodes().Select(c => new StoredTemplate(c)));
    }

    public override LibraryShelf<ILibraryPath, StoredTemplate> Traverse(ILibraryPath path)
    {
      var t = m_library.Traverse(path);
      return new LibraryShelf<ILibraryPath, StoredTemplate>(t.Path, t.GetPaths(), t.GetCodes().Select(c => new StoredTemplate(c)));
    }

    public override LibraryShelf<ILibraryPath, StoredTemplate> Traverse(ILibraryFilter filter)
    {
      // The filter is applied by the inner library; this override only rewraps the resulting
      // codes.
      var t = m_library.Traverse(filter);
      return new LibraryShelf<ILibraryPath, StoredTemplate>(t.Path, t.GetPaths(), t.GetCodes().Select(c => new StoredTemplate(c)));
    }

    public override LibraryShelf<ILibraryPath, StoredTemplate> Traverse(ILibraryPath path, ILibraryFilter filter)
    {
      var t = m_library.Traverse(path, filter);
      return new LibraryShelf<ILibraryPath, StoredTemplate>(t.Path, t.GetPaths(), t.GetCodes().Select(c => new StoredTemplate(c)));
    }

    /// <summary>
    /// The result of the inner lookup is wrapped; null is returned when that lookup finds nothing.
    /// </summary>
    public override StoredTemplate FindCode(ICode code) => m_library.FindCode(code) is ICode c ? new StoredTemplate(c) : null;

    /// <summary>
    /// A lookup by Guid follows the same rule: the inner hit is wrapped, and a miss returns null.
    /// </summary>
    public override StoredTemplate FindCode(Guid id) => m_library.FindCode(id) is ICode c ? new StoredTemplate(c) : null;
  }
}
