// Stand-in for the host scripting core (Rhino.Runtime.Code): marks an interface property whose value stands for the listed interfaces of the object behind it.

namespace Rhino.Runtime.Code.Editing;

[AttributeUsage(AttributeTargets.Property)]
public sealed class ProxyInterfaceAttribute : Attribute
{
  public ProxyInterfaceAttribute(params Type[] interfaces) { Interfaces = interfaces; }

  public Type[] Interfaces { get; }
}
