/*
 * Groups ILegacyGuid children under a container id and a host id; Children starts empty.
 */
using System;
using System.Collections.Generic;

namespace Rhino.Toolbars.IO.Legacy
{

  internal class LegacyPanelContainer : ILegacyGuid
  {
    public Guid Id { get; set; }
    public Guid HostId { get; set; }
    public List<ILegacyGuid> Children { get; set; }=[];
  }
}
