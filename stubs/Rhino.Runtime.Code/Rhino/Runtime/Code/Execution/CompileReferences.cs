// Stand-in for the host scripting core (Rhino.Runtime.Code): the assembly references of a code.

namespace Rhino.Runtime.Code.Execution;

public sealed class CompileReferences : IEnumerable<CompileReference>
{
  readonly List<CompileReference> m_references = new List<CompileReference>();
  readonly Code m_owner;

  internal CompileReferences(Code owner) { m_owner = owner; }

  /// <summary>Adds a reference and tells the code.</summary>
  public void Add(CompileReference reference)
  {
    m_references.Add(reference);
    m_owner.RaiseReferenceAdded(reference);
  }

  public bool Remove(CompileReference reference)
  {
    if (!m_references.Remove(reference)) return false;
    m_owner.RaiseReferenceRemoved(reference);
    return true;
  }

  public void Clear() => Set(Array.Empty<CompileReference>());

  /// <summary>Replaces the references and tells the code they were reset.</summary>
  public void Set(IEnumerable<CompileReference> references)
  {
    m_references.Clear();
    m_references.AddRange(references);
    m_owner.RaiseReferencesReset();
  }

  /// <summary>The references a build for <paramref name="framework"/> uses.</summary>
  public IEnumerable<CompileReference> GetReferences(TargetFramework framework) => m_references.ToArray();

  /// <summary>The references given by path (as opposed to loaded assemblies).</summary>
  public IEnumerable<CompileReference> GetPathReferences() => m_references.Where(r => r.PathExists).ToArray();

  public IEnumerator<CompileReference> GetEnumerator() => m_references.GetEnumerator();
  IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
