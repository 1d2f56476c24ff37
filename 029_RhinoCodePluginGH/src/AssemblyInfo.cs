using Grasshopper.Kernel;

namespace RhinoCodePluginGH;

public sealed class AssemblyInfo : GH_AssemblyInfo
{
    public override string Name => "RhinoCodePluginGH";

    public override Guid Id => new Guid("066D0A87-236F-4EAE-A0F4-9E42F5327962");
}
