// Stand-in for the host SDK: Rhino.UI.Controls.IRdkViewModel, the rendering UI's view model, whose data sources hand out data by provider id.
using System;

namespace Rhino.UI.Controls
{
  public interface IRdkViewModel
  {
    object GetData(Guid uuidDataType, bool bForWrite, bool bAutoChangeBracket);
  }
}
