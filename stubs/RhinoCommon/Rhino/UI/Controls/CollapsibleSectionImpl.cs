// Stand-in for the host SDK: Rhino.UI.Controls.CollapsibleSectionImpl, the native side of a managed
// collapsible section. There is no native rendering UI here: no view model, no native pointer.
using System;

namespace Rhino.UI.Controls
{
  public class CollapsibleSectionImpl : IDisposable
  {
    ICollapsibleSection m_client;

    public CollapsibleSectionImpl(ICollapsibleSection client) => m_client = client;

    public void ReplaceClient(ICollapsibleSection client) => m_client = client;

    public IRdkViewModel ViewModel => null;

    public IntPtr CppPointer => IntPtr.Zero;

    public event EventHandler<DataSource.EventArgs> DataChanged;

    public event EventHandler ViewModelActivated;

    public void Dispose() => m_client = null;
  }
}
