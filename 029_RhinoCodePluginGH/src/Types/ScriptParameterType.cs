/*
 * Wraps a script input or output parameter as Grasshopper data, with no casts or saving of its
 * own. It is valid whenever a parameter is present, and its text names the parameter and the full
 * name of its value type.
 */
using GH_IO.Serialization;
using GH_IO.Types;

using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

using Rhino.Runtime.Code.Execution;
using RhinoCodePlatform.GH;
using RhinoCodePlatform.GH1.IO;
using RhinoCodePlatform.PriviZa.Languages.GH1;

using System;
using Rhino.Runtime.Code.Languages;

namespace RhinoCodePluginGH.Types;

public sealed class ScriptParameterType : GH_Goo<ScriptParam>
{
    public override string TypeName => "ScriptParam";

    public override string TypeDescription => "Grasshopper script parameter (input or output)";

    public override bool IsValid => Value != null;

    public ScriptParameterType()
    {
    }

    public ScriptParameterType(ScriptParam scriptParam)
    {
        Value = scriptParam;
    }

    public override IGH_Goo Duplicate()
    {
        // The duplicate wraps the same ScriptParam instance.
        return new ScriptParameterType(Value);
    }

    public override string ToString()
    {
        if (IsValid)
            return TypeName + " (" + Value.Name + ": " + Value.ValueType.FullName + ")";

        return "Invalid " + TypeName;
    }
}
