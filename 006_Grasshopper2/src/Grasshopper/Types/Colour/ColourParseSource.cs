/*
 * Names the source a parsed colour came from, with None as the zero default.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Grasshopper.Types.Colour
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public enum ColourParseSource
    {
        None,
        Eto,
        Channels,
        OpenColor,
        Standard,
        Interpreted,
        Random
    }
}
