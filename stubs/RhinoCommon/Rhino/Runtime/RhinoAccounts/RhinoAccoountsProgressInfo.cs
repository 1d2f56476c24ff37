// Stand-in for the host SDK: Rhino.Runtime.RhinoAccounts.RhinoAccoountsProgressInfo, one progress
// report of a browser login: a description of the step and the values that go with it.
using System.Collections.Generic;

namespace Rhino.Runtime.RhinoAccounts
{
  public class RhinoAccoountsProgressInfo
  {
    public RhinoAccoountsProgressInfo(ProgressState state, Dictionary<object, object> data = null)
    {
      Data = data ?? new Dictionary<object, object>();
      switch (state)
      {
        case ProgressState.WebAuth: Description = "Please log in with your browser."; break;
        case ProgressState.RequestingToken: Description = "Requesting your login from the server..."; break;
        default: Description = "Finishing..."; break;
      }
    }

    public string Description { get; }
    public IReadOnlyDictionary<object, object> Data { get; }
  }
}
