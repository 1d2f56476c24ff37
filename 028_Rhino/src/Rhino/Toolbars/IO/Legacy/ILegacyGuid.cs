/*
 * Gives legacy toolbar objects a Guid Id whose setter is reachable only inside the assembly.
 */
using System;

namespace Rhino.Toolbars.IO.Legacy
{
    internal interface ILegacyGuid
    {
        Guid Id { get; internal set; }
    }
}
