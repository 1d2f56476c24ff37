// Stand-in for the host scripting core (Rhino.Runtime.Code): names the frame of a method compiled from a code's text.

namespace Rhino.Runtime.Code.Execution;

[AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property)]
public sealed class SourceFrameAttribute : Attribute
{
  public SourceFrameAttribute(string name) { }
}
