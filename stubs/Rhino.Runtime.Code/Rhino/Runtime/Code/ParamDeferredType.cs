// Stand-in for the host scripting core (Rhino.Runtime.Code): a parameter type named by assembly and type name, found when it is asked for.

namespace Rhino.Runtime.Code;

public class ParamDeferredType : ParamType
{
  public ParamDeferredType() { }

  public ParamDeferredType(string assemblyName, string typeName)
  {
    AssemblyName = assemblyName;
    TypeName = typeName;
  }

  public string AssemblyName { get; protected set; }
  public string TypeName { get; protected set; }

  /// <summary>The named type from the loaded assembly of that name; object while it is not loaded.</summary>
  public override Type Type
    => AppDomain.CurrentDomain.GetAssemblies()
         .Where(a => a.GetName().Name == AssemblyName)
         .Select(a => a.GetType(TypeName))
         .FirstOrDefault(t => t is not null) ?? typeof(object);
}
