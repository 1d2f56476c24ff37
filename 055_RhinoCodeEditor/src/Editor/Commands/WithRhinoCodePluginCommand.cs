/*
 * Gives derived commands access to the persistent settings of the plug-in whose id is held in
 * s_rhinocode.
 */
using System;

using Rhino;

namespace RhinoCodeEditor.Editor.Commands;

internal abstract class WithRhinoCodePluginCommand : WithInitCommand
{
    private static readonly Guid s_rhinocode = new Guid("c9cba87a-23ce-4f15-a918-97645c05cde7");

    protected static PersistentSettings GetSettings()
    {
        return PersistentSettings.FromPlugInId(s_rhinocode);
    }
}
