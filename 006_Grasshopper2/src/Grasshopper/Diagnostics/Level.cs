/*
 * Flags enum in which each level is a distinct bit from 0x01 to 0x80, so levels combine by bitwise
 * OR.
 */
using System;

namespace Grasshopper.Diagnostics
{
    [Flags]
    public enum Level
    {
        None = 0x00,
        Info = 0x01,
        Event = 0x02,
        Timer = 0x04,
        Object = 0x08,
        Warning = 0x10,
        Error = 0x20,
        Exception = 0x40,
        Command = 0x80
    }
}
