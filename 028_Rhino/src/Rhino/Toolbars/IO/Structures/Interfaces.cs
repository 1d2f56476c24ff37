/*
 * Defines the shape of the toolbar node tree. Each node has a read-only Guid, a localised name, a
 * settable parent and read-only children, and can copy itself through ReturnCopy with a recursive
 * flag. Plug-in nodes add their plug-in Id and a loaded flag.
 */
using System;
using System.Collections.Generic;
using Eto.Drawing;

namespace Rhino.Toolbars.IO.Structures
{
    internal interface IToolbarNode
    {
        Guid Id { get; }

        LocaleText Name { get; set; }

        IToolbarNode Parent { get; set; }

        IReadOnlyCollection<IToolbarNode> Children { get; }

        IToolbarNode ReturnCopy(bool recursive);
    }

    interface IPluginDerivedNode : IToolbarNode
    {
        Guid PlugInId { get; }
        bool PlugInLoaded { get; }
    }
}
