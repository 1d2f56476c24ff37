/*
 * Adds a modified flag and a source Guid to a Guid-identified legacy element.
 */
using System;

namespace Rhino.Toolbars.IO.Legacy
{
    internal interface ILegacyToolbarElement:ILegacyGuid
    {
        bool Modified { get; internal set; }
        Guid SourceGuid { get; internal set; }
    }
}
