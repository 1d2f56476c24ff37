// Stand-in for the host scripting core (Rhino.Runtime.Code): a storage site library of one template (a single file a
// site offers), walked and expanded at once.

namespace Rhino.Runtime.Code.Storage;

public sealed class SiteTemplateFastLibrary<T> : SiteLibrary<T>, IStorageSiteFastLibrary where T : ICode
{
  public SiteTemplateFastLibrary(Uri uri, T template) : base(new Uri(uri, ".")) { m_codes.Add(template); }

  public override bool IsHidden(ILibraryPath path) => false;
  public override bool IsHidden(T code) => false;

  public Task Visit(ILibraryVisitor visitor, CancellationToken token)
  {
    visitor.Begin();
    foreach (var code in m_codes)
    {
      token.ThrowIfCancellationRequested();
      visitor.Visit(code);
    }
    visitor.End();
    return Task.CompletedTask;
  }

  public bool IsExpanded(ILibraryPath path) => true;
  public Task Expand(ILibraryPath path, CancellationToken token) => Task.CompletedTask;
  public Task Expand(ILibraryPath path, ILibraryFilter filter, CancellationToken token) => Task.CompletedTask;
  public void Reduce(ILibraryPath path) { }
}
