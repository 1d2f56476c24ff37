// Stand-in for the host scripting core (Rhino.Runtime.Code): a project can not be stored because its storage is read-only.
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Projects;

public class ProjectReadOnlyStorageException : Exception
{
  public ProjectReadOnlyStorageException(IStorageFilter filter, string message) : base(message) { Filter = filter; }

  /// <summary>The filter of storages the project can be stored to instead.</summary>
  public IStorageFilter Filter { get; }
}
