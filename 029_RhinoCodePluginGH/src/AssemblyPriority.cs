/*
 * Starts the scripting platform with its server before Grasshopper continues loading this
 * assembly's components.
 */
using Grasshopper.Kernel;
using RhinoCodePlatform.PriviZa;

namespace RhinoCodePluginGH;

public sealed class AssemblyPriority : GH_AssemblyPriority
{
    public override GH_LoadingInstruction PriorityLoad()
    {
        Registrar.StartPlatform(startServer: true);

        return GH_LoadingInstruction.Proceed;
    }
}
