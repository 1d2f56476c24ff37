// Stand-in for the older node editor's SDK: what a component library says about itself.
using System;
using System.Drawing;

namespace Grasshopper.Kernel
{
  public abstract class GH_AssemblyInfo
  {
    public virtual string Name => string.Empty;
    public virtual string Description => string.Empty;
    public virtual Bitmap Icon => null;
    public virtual Guid Id => Guid.Empty;
    public virtual string AuthorName => string.Empty;
    public virtual string AuthorContact => string.Empty;
    public virtual string Version => string.Empty;
    public virtual GH_LibraryLicense License => GH_LibraryLicense.opensource;
  }
}
