/*
 * Wraps a local Yak package repository, reached through a file URI, as a publish target that needs
 * no sign-in. TryCreate parses the source and builds the repository through the factory. It logs
 * any exception and reports it as a false result instead of throwing.
 */
using System;
using System.Threading.Tasks;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;

using Yak;

namespace RhinoCodePlatform.PriviZa.Projects;

public class PriviZaYakLocalTarget : PriviZaYakTarget<LocalPackageRepository>
{
  public static bool TryCreate(string source, string id, string title, out PriviZaYakLocalTarget target)
  {
    target = null;
    try
    {
      var uri = source.ToUri(null);
      // Only file URIs are accepted. A null parse result or any other scheme returns false without
      // logging.
      if (uri is not null && uri.Scheme == System.Uri.UriSchemeFile)
      {
        // The cast throws if the factory returns another repository type, and the catch turns that
        // into a logged false.
        var repo = (LocalPackageRepository)PackageRepositoryFactory.Create(source, s_header);
        target = new PriviZaYakLocalTarget(uri, repo, id, title);
        return true;
      }
    }
    catch (Exception ex)
    {
      RhinoCode.Logger.Error($"Error creating yak repo from source {source} | {ex}");
    }
    return false;
  }

  protected static readonly ProductHeaderValue s_header = new ProductHeaderValue("priviza_project_publish_local");

  public PriviZaYakLocalTarget(Uri source, LocalPackageRepository repo, string id, string title)
    : base(source, repo, id, title)
  {
    NeedsAuth = false;
  }

  public override Task<bool> TryAuthInto()
  {
    return Task.FromResult(true);
  }
}
