using System.Collections.Generic;

namespace TelteRa.RhinoAccounts
{
  /// <summary>
  /// The ids sent to associate this device with the account that just logged in.
  /// </summary>
  class UserIds
  {
    public string UserDeviceId { get; set; }
    public string DeviceId { get; set; }
    public string RhinoAccountId { get; set; }
    public List<string> Emails { get; set; }
  }
}
