// Stand-in for the older node editor's SDK: a remote control panel item standing for a document object.
using Grasshopper.Kernel;

namespace Grasshopper.GUI.RemotePanel
{
  public abstract class RcpDocumentObjectItem<T> : RcpItem where T : class, IGH_DocumentObject
  {
    protected RcpDocumentObjectItem(T owner)
    {
      Owner = owner;
    }

    public T Owner { get; private set; }

    /// <summary>
    /// A deleted item no longer stands for its object.
    /// </summary>
    public override void OnDelete() => Owner = null;
  }
}
