/*
 * Contract for a Guid-valued 128-bit hash, with an event raised on change.
 */
using System;

namespace GrasshopperIO.DataBase {
    public interface IHash128 {
        System.Guid Hash128 { get; }
        event EventHandler<EventArgs> Hash128Changed;
    }
}
