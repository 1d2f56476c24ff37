/*
 * Holds the source URI and the typed package repository shared by the local and remote yak
 * servers, which set both once through this constructor.
 */
using System.Diagnostics.CodeAnalysis;

using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;

using Yak;

namespace RhinoCodePlatform.PriviZa.Projects;

public abstract partial class PriviZaYakServer<T> : ProjectPackageServer, IPriviZaYakServer
  where T : IPackageRepository
{
  protected readonly Uri m_source;
  protected readonly T m_repo;

  public PriviZaYakServer(Uri source, T repo, string id, string title)
    : base(id, title)
  {
    m_source = source;
    m_repo = repo;
  }
}
