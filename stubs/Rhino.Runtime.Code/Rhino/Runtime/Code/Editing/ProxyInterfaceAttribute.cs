// Stand-in for the host scripting core (Rhino.Runtime.Code): marks an interface as standing for the listed interfaces of the object behind it.

namespace Rhino.Runtime.Code.Editing;

[AttributeUsage(AttributeTargets.Interface)]
public sealed class ProxyInterfaceAttribute : Attribute
{
  public ProxyInterfaceAttribute(params Type[] interfaces) { Interfaces = interfaces; }

  public Type[] Interfaces { get; }
}
