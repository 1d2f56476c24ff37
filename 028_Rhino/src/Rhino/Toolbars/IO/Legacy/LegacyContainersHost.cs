/*
 * Holds only a GUID identity for a container host, set at construction and changeable afterwards.
 */
using System;

namespace Rhino.Toolbars.IO.Legacy
{
  internal class LegacyContainersHost : ILegacyGuid
  {
    public Guid Id { get; set; }
    public LegacyContainersHost(Guid id) => Id = id;
  }
}
