// Stand-in for the host scripting core (Rhino.Runtime.Code): marks an assembly built from a code with the code's id.

namespace Rhino.Runtime.Code.Execution;

[AttributeUsage(AttributeTargets.Assembly)]
public sealed class SourceIdentityAttribute : Attribute
{
  public SourceIdentityAttribute(string id) { Id = Guid.Parse(id); }

  public Guid Id { get; }

  public static bool TryGetSourceId(System.Reflection.Assembly assembly, ref Guid id)
  {
    if (GetCustomAttribute(assembly, typeof(SourceIdentityAttribute)) is SourceIdentityAttribute attr)
    {
      id = attr.Id;
      return true;
    }
    return false;
  }
}
