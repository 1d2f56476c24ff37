// Stand-in for the host SDK: Rhino.UI.Controls.DataSource.ProviderIds, the ids of the rendering UI's data providers.
using System;

namespace Rhino.UI.Controls.DataSource
{
  public static class ProviderIds
  {
    public static Guid ContentSelection { get; } = new Guid("c8d9a1d3-2b1c-4d6e-9a55-6f2d0c6b1e01");
  }
}
