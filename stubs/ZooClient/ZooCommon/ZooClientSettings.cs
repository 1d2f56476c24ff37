// Stand-in for the host's licence client: ZooCommon.ZooClientSettings, the settings of the LAN licence
// server connection. No server is set up here: its name is empty.
namespace ZooCommon
{
  public static class ZooClientSettings
  {
    public static string ZooServerName() => string.Empty;
  }
}
