/*
 * Base class for Yak publish targets. It keeps the repository URI and a repository object whose
 * type each subclass chooses.
 */
using System;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;

using Yak;

namespace RhinoCodePlatform.PriviZa.Projects;

public abstract class PriviZaYakTarget<T> : ProjectPublishTarget
{
  protected readonly Uri m_source;
  protected readonly T m_repo;

  public PriviZaYakTarget(Uri source, T repo, string id, string title)
    : base(id, title)
  {
    m_source = source;
    m_repo = repo;
  }
}
