/*
 * Exposes a Guid that implementing types report as their CustomIoId.
 */
using System;

namespace GrasshopperIO
{
  public interface ICustomIoId
  {
    Guid CustomIoId { get; }
  }
}
