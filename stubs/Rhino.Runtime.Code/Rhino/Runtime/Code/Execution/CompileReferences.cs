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

  /// <summary>Adds a reference that only builds for <paramref name="framework"/> use.</summary>
  public void Add(CompileReference reference, TargetFramework framework)
  {
    m_frameworkReferences.Add((reference, framework));
    m_owner.RaiseReferenceAdded(reference);
  }
  readonly List<(CompileReference Reference, TargetFramework Framework)> m_frameworkReferences = new List<(CompileReference, TargetFramework)>();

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
    m_frameworkReferences.Clear();
    m_references.AddRange(references);
    m_owner.RaiseReferencesReset();
  }

  /// <summary>The references a build for <paramref name="framework"/> uses.</summary>
  public IEnumerable<CompileReference> GetReferences(TargetFramework framework)
    => m_references.Concat(m_frameworkReferences.Where(r => Equals(r.Framework, framework)).Select(r => r.Reference)).ToArray();

  /// <summary>The references given by path (as opposed to loaded assemblies).</summary>
  public IEnumerable<CompileReference> GetPathReferences() => m_references.Where(r => r.PathExists).ToArray();

  public IEnumerator<CompileReference> GetEnumerator() => m_references.GetEnumerator();
  IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
